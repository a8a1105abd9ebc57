/*
 * Collects the SMS code and a new password for an account being registered, then registers and
 * signs the user in. The fragment is built with the profile entered earlier and the code the user
 * must type back. Each change in any of its three fields updates the rule icons and the Save
 * button. Save comes from the button or from the confirmation field's Done key, and checks the
 * code, the rules and the match. RegisterUserAsync then registers, logs in, stores the card code,
 * token and terms version, and moves to the email screen.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using PririFen.Droid.Code.Components;
using PririFen.Droid.Code.Settings.Fragments;
using RestaurantApp;
using RestaurantApp.Model;

namespace PririFen.Droid.Code.Authentication.Fragments
{
    /// <summary>
    /// Registration 2/2: the code sent by SMS to the new phone number and the password of the new account.
    /// </summary>
    public class AuthenticationResetPasswordFragment : Fragment
    {
        private TextView InstructionsTextView => View.FindViewById<TextView>(Resource.Id.reset_password_instructions);
        private View CodeView => View.FindViewById<View>(Resource.Id.reset_password_code);
        private View FirstPasswordView => View.FindViewById<View>(Resource.Id.reset_password_first);
        private View SecondPasswordView => View.FindViewById<View>(Resource.Id.reset_password_second);
        private ImageView LengthRuleImageView => View.FindViewById<ImageView>(Resource.Id.reset_password_length_rule);
        private ImageView UppercaseRuleImageView => View.FindViewById<ImageView>(Resource.Id.reset_password_uppercase_rule);
        private ImageView DigitRuleImageView => View.FindViewById<ImageView>(Resource.Id.reset_password_digit_rule);
        private Button SaveButton => View.FindViewById<Button>(Resource.Id.reset_password_save);

        private TextFieldComponent CodeTextField { get; set; }
        private TextFieldComponent FirstPasswordTextField { get; set; }
        private TextFieldComponent SecondPasswordTextField { get; set; }
        private LoyaltyClient UserProfile { get; set; }
        /// <summary>
        /// The expected code, compared against the typed code after trimming.
        /// </summary>
        private string ValidationCode { get; set; }

        public AuthenticationResetPasswordFragment(LoyaltyClient userProfile, string validationCode)
        {
            UserProfile = userProfile;
            ValidationCode = validationCode;
        }

        /// <summary>
        /// This is async void and is started from the Save handler. The loading overlay stays up
        /// until both registration and login have returned.
        /// </summary>
        private async void RegisterUserAsync(string password)
        {
            RunOnUIThread(() =>
            {
                LoadingComponent.ToggleLoading(true);
            });

            bool isSuccess = false;

            // The manager calls block, so they run on a thread-pool thread. isSuccess is captured
            // and written there, and it is read only after the await.
            await Task.Run(() =>
            {
                var loyaltyManager = DroidManager.Instance.LoyaltyManager;
                var userRegister = new UserLoginRegister
                {
                    Name = UserProfile.Nome,
                    Email = UserProfile.Email,
                    PhoneNumber = UserProfile.Telemovel,
                    Password = password,
                    AcceptMarketingCommunication = UserProfile.ACEITA_EMAIL_MARKETING || UserProfile.ACEITA_SMS_MARKETING,
                    AcceptPrivacyPolicy = UserProfile.ACEITA_EMAIL_PRIVACIDADE || UserProfile.ACEITA_SMS_PRIVACIDADE
                };

                // Login is tried only if registration succeeded. A failure of either call ends the
                // task before the profile is touched.
                isSuccess = loyaltyManager.RegisterUser(userRegister, out string accessToken)
                    && loyaltyManager.LoginWithPhone(UserProfile.Telemovel, password);

                if (!isSuccess)
                {
                    return;
                }

                // The card code and access token are taken from the manager's client after login
                // and copied into the profile that is handed to the email screen.
                UserProfile.CodCartao = loyaltyManager.Client?.CodCartao;
                UserProfile.AccessToken = loyaltyManager.Client?.AccessToken;

                // The terms were accepted on the registration screen
                var userProfile = DroidManager.Instance.GetUserProfile();
                if (userProfile != null)
                {
                    // A missing terms version is stored as 0.
                    userProfile.TermsAndConditionsVersion = LegalFragment.TermsAndConditionsVersion.GetValueOrDefault();
                    DroidManager.Instance.UpdateUserProfile(userProfile);
                }
            });

            RunOnUIThread(() =>
            {
                LoadingComponent.ToggleLoading(false);

                if (!isSuccess)
                {
                    new AlertDialogError(Activity, GetString(Resource.String.reset_password_title),
                        GetString(Resource.String.reset_password_error_register_message)).Show();

                    return;
                }

                // On success the email screen opens with the updated profile and clearStack set.
                // On failure the user stays on this screen to try again.
                RequestNavigationTo(new EmailFragment(UserProfile), clearStack: true);
            });
        }

        /// <summary>
        /// These rules read the first field live: "Abcdefg1" passes all three, while "abcdefgh"
        /// passes only the length rule.
        /// </summary>
        private bool IsLengthRuleMatched => FirstPasswordTextField.Text.Length >= 8;
        private bool IsUppercaseRuleMatched => FirstPasswordTextField.Text.Any(c => char.IsUpper(c));
        private bool IsDigitRuleMatched => FirstPasswordTextField.Text.Any(c => char.IsDigit(c));

        private void TextFieldAfterTextChangedEvent(object sender, string e)
        {
            int drawableResourceIdMatch = Resource.Drawable.check;
            int drawableResourceIdNonMatch = Resource.Drawable.password_cross;

            LengthRuleImageView.SetImageResource(IsLengthRuleMatched ? drawableResourceIdMatch : drawableResourceIdNonMatch);
            UppercaseRuleImageView.SetImageResource(IsUppercaseRuleMatched ? drawableResourceIdMatch : drawableResourceIdNonMatch);
            DigitRuleImageView.SetImageResource(IsDigitRuleMatched ? drawableResourceIdMatch : drawableResourceIdNonMatch);

            // Save needs a code, all three rules and a non-blank confirmation. Whether the two
            // passwords match is left to the click handler.
            SaveButton.Enabled = !string.IsNullOrWhiteSpace(CodeTextField.Text) && IsLengthRuleMatched && IsUppercaseRuleMatched
                && IsDigitRuleMatched && !string.IsNullOrWhiteSpace(SecondPasswordTextField.Text);
        }

        private void SaveButtonClickEvent(object sender, EventArgs e)
        {
            // The trimmed code must equal ValidationCode exactly. On a mismatch the field is
            // cleared, which raises AfterTextChanged and disables Save again.
            if (string.IsNullOrWhiteSpace(CodeTextField.Text) || CodeTextField.Text.Trim() != ValidationCode)
            {
                CodeTextField.Text = "";

                new AlertDialogMessage(Activity, GetString(Resource.String.reset_password_error_code_title),
                    GetString(Resource.String.reset_password_error_code_message),
                    DroidManager.Configuration.AppConfig.AlertConfig.WarningImageDrawable).Show();

                return;
            }

            // The rules are checked again because the confirmation field's Done key reaches this
            // handler even while Save is disabled.
            if (!IsLengthRuleMatched || !IsUppercaseRuleMatched || !IsDigitRuleMatched)
            {
                new AlertDialogError(Activity, GetString(Resource.String.reset_password_title),
                    GetString(Resource.String.settings_personal_data_change_password_new_password_dialog_error_rules_message)).Show();

                return;
            }

            if (FirstPasswordTextField.Text != SecondPasswordTextField.Text)
            {
                new AlertDialogError(Activity, GetString(Resource.String.reset_password_title),
                    GetString(Resource.String.settings_personal_data_change_password_new_password_dialog_error_different_passwords_message)).Show();

                return;
            }

            RegisterUserAsync(FirstPasswordTextField.Text);
        }

        private void ApplyInstructions()
        {
            string phoneNumber = IxroVexExtensions.GroupPhoneNumber(UserProfile.Telemovel);
            string message = string.Format(GetString(Resource.String.reset_password_instructions), phoneNumber);
            // This is the first occurrence of the grouped number in the formatted message. If the
            // message does not contain the number, start is -1 and the text is shown without
            // styling.
            int start = message.IndexOf(phoneNumber);

            var spannableString = new SpannableString(message);
            var pageConfig = DroidManager.Configuration.AppConfig.ResetPasswordPageConfig;

            if (start >= 0 && phoneNumber.Length > 0)
            {
                // Colour, the optional typeface and the optional underline all cover the same
                // range; a number starting at 14 with length 11 spans 14 to 25. ExclusiveExclusive
                // keeps text inserted at either edge unstyled.
                spannableString.SetSpan(new ForegroundColorSpan(DroidManager.Configuration.AppConfig.Color_1), start, start + phoneNumber.Length, SpanTypes.ExclusiveExclusive);

                if (pageConfig?.HighlightedTextTypeface != null)
                {
                    spannableString.SetSpan(Utils.GetTypefaceSpan(pageConfig.HighlightedTextTypeface), start, start + phoneNumber.Length, SpanTypes.ExclusiveExclusive);
                }

                if (pageConfig?.HighlightedTextUnderlined == true)
                {
                    spannableString.SetSpan(new UnderlineSpan(), start, start + phoneNumber.Length, SpanTypes.ExclusiveExclusive);
                }
            }

            InstructionsTextView.SetText(spannableString, TextView.BufferType.Spannable);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.AuthenticationResetPasswordFragmentLayout, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            HookHeaderComponent(GetString(Resource.String.reset_password_title));

            string subtitle = GetString(Resource.String.reset_password_subtitle);

            if (!string.IsNullOrWhiteSpace(subtitle))
            {
                HeaderComponent.SetSubtitle(subtitle);
            }

            ApplyInstructions();

            // ClassNumber gives a numeric keyboard. It has no password bit, so the field stays
            // unmasked.
            CodeTextField = new TextFieldComponent(CodeView)
            {
                TextLabel = GetString(Resource.String.reset_password_code),
                InputType = InputTypes.ClassNumber
            };

            CodeTextField.SetSingleLine(true);

            // Passing the password variation alone makes TextFieldComponent force a masked text
            // field and show its mask button.
            FirstPasswordTextField = new TextFieldComponent(FirstPasswordView, false, false)
            {
                TextLabel = GetString(Resource.String.settings_personal_data_change_password_new_password),
                InputType = InputTypes.TextVariationPassword
            };

            SecondPasswordTextField = new TextFieldComponent(SecondPasswordView, false, false)
            {
                TextLabel = GetString(Resource.String.settings_personal_data_change_password_new_password_confirm),
                InputType = InputTypes.TextVariationPassword
            };

            // All three fields share one handler, so any change re-evaluates every rule and the
            // Save state. Each handler is removed before it is added, so it is never attached
            // twice to the same component.
            CodeTextField.AfterTextChanged -= TextFieldAfterTextChangedEvent;
            CodeTextField.AfterTextChanged += TextFieldAfterTextChangedEvent;

            FirstPasswordTextField.AfterTextChanged -= TextFieldAfterTextChangedEvent;
            FirstPasswordTextField.AfterTextChanged += TextFieldAfterTextChangedEvent;

            SecondPasswordTextField.AfterTextChanged -= TextFieldAfterTextChangedEvent;
            SecondPasswordTextField.AfterTextChanged += TextFieldAfterTextChangedEvent;

            // Done on the confirmation field runs the same checks as tapping Save.
            SecondPasswordTextField.Done -= SaveButtonClickEvent;
            SecondPasswordTextField.Done += SaveButtonClickEvent;

            SaveButton.Click -= SaveButtonClickEvent;
            SaveButton.Click += SaveButtonClickEvent;
        }
    }
}
