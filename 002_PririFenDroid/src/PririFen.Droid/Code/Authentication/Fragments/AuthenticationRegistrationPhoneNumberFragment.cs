/*
 * Collects a name, email, phone number and email/SMS consent choices for a phone-number
 * registration, then checks with the loyalty manager whether that number is already registered.
 * Every text change or radio toggle re-runs ValidateFields to enable or disable the agree button.
 * Clicking agree runs stricter checks on name, phone and email, showing a warning dialog at the
 * first failure. When all checks pass, SaveUserProfileAsync builds the profile, runs the existence
 * lookup off the UI thread, and then offers login if the number exists or moves to the next step
 * with the profile and validation code. All handlers rely on the view and text field components
 * that OnViewCreated sets up.
 */
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using PririFen.Droid.Code.Components;
using Java.Util;
using RestaurantApp;
using System;
using System.Linq;
using System.Threading.Tasks;
using Application = Android.App.Application;
using Environment = Android.OS.Environment;
using ScrollView = Android.Widget.ScrollView;
using IxroVex.Unified;
using static Android.Views.View;
using IxroVex;

namespace PririFen.Droid.Code.Authentication.Fragments
{
    public class AuthenticationRegistrationPhoneNumberFragment : Fragment
    {
        /// <summary>
        /// Each of these view properties calls FindViewById on every access, so they work only
        /// while the fragment's View exists, after OnCreateView has returned a layout.
        /// </summary>
        private View PhoneNumberView => View.FindViewById<View>(Resource.Id.registration_phone_number_input);
        private Button AgreeButton => View.FindViewById<Button>(Resource.Id.registration_phone_number_agree);
        private Button ReadTermsButton => View.FindViewById<Button>(Resource.Id.registration_phone_number_terms);
        private View ProfileNameView => View.FindViewById<View>(Resource.Id.registration_phone_number_name);
        private View EmailView => View.FindViewById<View>(Resource.Id.registration_phone_number_email);
        private RadioButton EmailYesRadioButton => View.FindViewById<RadioButton>(Resource.Id.registration_phone_number_email_yes);
        private RadioButton EmailNoRadioButton => View.FindViewById<RadioButton>(Resource.Id.registration_phone_number_email_no);

        private RadioButton SMSYesRadioButton => View.FindViewById<RadioButton>(Resource.Id.registration_phone_number_sms_yes);
        private RadioButton SMSNoRadioButton => View.FindViewById<RadioButton>(Resource.Id.registration_phone_number_sms_no);
        /// <summary>
        /// These text field wrappers are created in OnViewCreated; any handler or validation that
        /// runs before that would find them null.
        /// </summary>
        private TextFieldComponent PhoneNumberTextField { get; set; }
        private TextFieldComponent ProfileNameTextField { get; set; }
        private TextFieldComponent EmailTextField { get; set; }
        /// <summary>
        /// Set when the user submits and handed to the next step, so it holds the profile last
        /// built from the form.
        /// </summary>
        private LoyaltyClient UserProfile { get; set; }

        /// <summary>
        /// Declared async void because it is started from a click handler and nothing awaits it, so
        /// the click handler returns as soon as the first await is reached.
        /// </summary>
        private async void SaveUserProfileAsync(string phoneNumber, string email, string name, bool emailChecked, bool smsChecked)
        {
            RunOnUIThread(() =>
            {
                LoadingComponent.ToggleLoading(true);
            });

            // The marketing and privacy flags for each channel share one value, so choosing "yes"
            // for email sets both email flags to true and "no" sets both to false; SMS works the
            // same way.
            UserProfile = new LoyaltyClient
            {
                Nome = name,
                Email = email,
                Telemovel = phoneNumber,
                ACEITA_EMAIL_MARKETING = emailChecked,
                ACEITA_EMAIL_PRIVACIDADE = emailChecked,
                ACEITA_SMS_MARKETING = smsChecked,
                ACEITA_SMS_PRIVACIDADE = smsChecked,
                APLICAR_RGPD = true
            };

            string validationCode = "";
            bool userExists = false;

            // The existence lookup runs on a thread-pool thread so the UI thread stays free while
            // the loading indicator shows. The out parameter can't be captured inside the lambda,
            // so the result and code come out through these locals.
            await Task.Run(() =>
            {
                userExists = DroidManager.Instance.LoyaltyManager.UsersExist(phoneNumber, out validationCode, hash: DroidManager.Configuration.AppHash, pinSize: 5);
            });

            // After the await the code may not be on the UI thread, so dialog and navigation work
            // is marshalled back here.
            RunOnUIThread(() =>
            {
                LoadingComponent.ToggleLoading(false);

                // Declared as null before it is built so that the negative-button lambda can
                // capture the variable and dismiss this same dialog later.
                AlertDialogMessage userAlreadyExists = null;

                if (userExists)
                {
                    // The positive button "correct" has no handler and only closes the dialog,
                    // which leaves the user on this form to change the number. The negative button
                    // dismisses the dialog and goes to phone-number login.
                    userAlreadyExists = new AlertDialogMessage(Activity, GetString(Resource.String.dialog_number_already_exists), GetString(Resource.String.dialog_confirm_number_already_exists), DroidManager.Configuration.AppConfig.AlertConfig.WarningImageDrawable,
                        null,
                        positiveButtonText: GetString(Resource.String.correct),
                        null,
                        negativeButtonText: GetString(Resource.String.doLogin),
                        negativeButtonEvent: (c, e) =>
                        {
                            userAlreadyExists.Dismiss();
                            RequestNavigationTo(new AuthenticationLoginPhoneNumberFragment());
                        });

                    userAlreadyExists.Show();

                    return;
                }

                // Reached only when the number is not yet registered; the validation code from the
                // lookup is passed on with the profile.
                RequestNavigationTo(new AuthenticationResetPasswordFragment(UserProfile, validationCode));
            });

        }

        private bool ValidateFields()
        {
            if (string.IsNullOrEmpty(EmailTextField.Text))
            {
                return false;
            }

            if (string.IsNullOrEmpty(ProfileNameTextField.Text))
            {
                return false;
            }

            if (string.IsNullOrEmpty(PhoneNumberTextField.Text))
            {
                return false;
            }

            if (!EmailYesRadioButton.Checked && !EmailNoRadioButton.Checked)
            {
                return false;
            }

            if (!SMSYesRadioButton.Checked && !SMSNoRadioButton.Checked)
            {
                return false;
            }

            return true;
        }

        private void TextFieldAfterTextChangedEvent(object sender, string e)
        {
            AgreeButton.Enabled = ValidateFields();
        }

        private void EmailRadioButtonCheckedChangeEvent(object sender, CompoundButton.CheckedChangeEventArgs e)
        {   
            AgreeButton.Enabled = ValidateFields();
        }

        private void SMSRadioButtonCheckedChangeEvent(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            AgreeButton.Enabled = ValidateFields();
        }

        private void AgreeButtonClickEvent(object sender, EventArgs e)
        {
            // The email is trimmed before validation and that trimmed value is what gets saved.
            // The phone number goes on untrimmed.
            string mail = EmailTextField.Text?.Trim();

            // The name must contain at least one non-space character and only letters or
            // whitespace. "Ana Silva" and "José" pass because accented letters count as letters,
            // while "Ana2" or "Ana-Maria" fail.
            if (string.IsNullOrWhiteSpace(ProfileNameTextField.Text) || !ProfileNameTextField.Text.All(query => char.IsLetter(query) || char.IsWhiteSpace(query)))
            {
               new AlertDialogMessage(Activity, GetString(Resource.String.name), GetString(Resource.String.registration_phone_error_invalid_name_message), DroidManager.Configuration.AppConfig.AlertConfig.WarningImageDrawable,
                    null,
                    positiveButtonText: null,
                    null,
                    negativeButtonText: null,
                    negativeButtonEvent: null).Show();

                return;
            }


            // Run only after the character check has passed, so CleanName always receives a name
            // made of letters and spaces.
            string profileName = ProfileNameTextField.Text.CleanName();


            // The phone check comes before the email check, so when both are wrong only the phone
            // dialog is shown.
            if (!UnifiedUtils.ValidatePortuguesePhoneNumber(PhoneNumberTextField.Text))
            {
                new AlertDialogMessage(Activity, GetString(Resource.String.dialog_invalid_phone_number_title), GetString(Resource.String.dialog_invalid_phone_number_message), DroidManager.Configuration.AppConfig.AlertConfig.WarningImageDrawable,
                    null,
                    positiveButtonText: null,
                    null,
                    negativeButtonText: null,
                    negativeButtonEvent: null).Show();

                return;
            }

            if (!UnifiedUtils.ValidateEmailSimple(mail))
            {
                new AlertDialogMessage(Activity, GetString(Resource.String.email_dialog_error_invalid_email_title), GetString(Resource.String.email_dialog_error_invalid_email_message), DroidManager.Configuration.AppConfig.AlertConfig.WarningImageDrawable,
                    null,
                    positiveButtonText: null,
                    null,
                    negativeButtonText: null,
                    negativeButtonEvent: null).Show();

                return;
            }

            // The consent flags are the "yes" buttons' states. ValidateFields has already required
            // one choice in each pair, so false here means "no" was picked.
            SaveUserProfileAsync(PhoneNumberTextField.Text, mail, profileName, EmailYesRadioButton.Checked, SMSYesRadioButton.Checked);
        }

        private void ReadTermsButtonClickEvent(object sender, EventArgs e)
        {
            // Opens the terms-and-conditions content in place of this form.
            RequestNavigationTo(new Settings.Fragments.LegalFragment(Settings.Fragments.LegalFragment.ContentTypes.TermsAndConditions, true));
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // attachToRoot is false because the fragment framework attaches the returned view to
            // the container itself.
            return inflater.Inflate(Resource.Layout.AuthenticationRegistrationPhoneNumberFragmentLayout, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            HookHeaderComponent(GetString(Resource.String.registration_phone_title));

            string subtitle = GetString(Resource.String.registration_phone_subtitle);

            // The subtitle is set only when the string resource has visible text, so an empty
            // resource leaves the header without one.
            if (!string.IsNullOrWhiteSpace(subtitle))
            {
                HeaderComponent.SetSubtitle(subtitle);
            }

            ProfileNameTextField = new TextFieldComponent(ProfileNameView)
            {
                TextLabel = GetString(Resource.String.name)
            };

            ProfileNameTextField.SetSingleLine(true);

            EmailTextField = new TextFieldComponent(EmailView)
            {
                TextLabel = GetString(Resource.String.email),
                InputType = InputTypes.TextVariationEmailAddress
            };

            // The phone field shows a fixed "+351" prefix and uses the phone input type.
            // ValidatePortuguesePhoneNumber later checks the Text property.
            PhoneNumberTextField = new TextFieldComponent(PhoneNumberView)
            {
                TextLabel = GetString(Resource.String.phone_number),
                TextPrefix = "+351",
                InputType = Android.Text.InputTypes.ClassPhone
            };

            // Each handler is removed before it is added so that a repeated OnViewCreated on the
            // same objects leaves one subscription, not two, and each change re-runs validation
            // only once.
            PhoneNumberTextField.AfterTextChanged -= TextFieldAfterTextChangedEvent;
            PhoneNumberTextField.AfterTextChanged += TextFieldAfterTextChangedEvent;

            ProfileNameTextField.AfterTextChanged -= TextFieldAfterTextChangedEvent;
            ProfileNameTextField.AfterTextChanged += TextFieldAfterTextChangedEvent;

            EmailTextField.AfterTextChanged -= TextFieldAfterTextChangedEvent;
            EmailTextField.AfterTextChanged += TextFieldAfterTextChangedEvent;

            // Both buttons of a pair feed the same handler, so the agree button's state is updated
            // whichever button changes.
            EmailYesRadioButton.CheckedChange -= EmailRadioButtonCheckedChangeEvent;
            EmailYesRadioButton.CheckedChange += EmailRadioButtonCheckedChangeEvent;

            EmailNoRadioButton.CheckedChange -= EmailRadioButtonCheckedChangeEvent;
            EmailNoRadioButton.CheckedChange += EmailRadioButtonCheckedChangeEvent;

            SMSYesRadioButton.CheckedChange -= SMSRadioButtonCheckedChangeEvent;
            SMSYesRadioButton.CheckedChange += SMSRadioButtonCheckedChangeEvent;

            SMSNoRadioButton.CheckedChange -= SMSRadioButtonCheckedChangeEvent;
            SMSNoRadioButton.CheckedChange += SMSRadioButtonCheckedChangeEvent;

            // The agree button is never disabled here, so it starts in whatever enabled state the
            // layout gives it until the first text or radio change runs ValidateFields.
            AgreeButton.Click -= AgreeButtonClickEvent;
            AgreeButton.Click += AgreeButtonClickEvent;

            ReadTermsButton.Click -= ReadTermsButtonClickEvent;
            ReadTermsButton.Click += ReadTermsButtonClickEvent;
        }
    }
}
