/*
 * Lets the user view and edit their loyalty profile: name, birthdate, gender, street address and
 * postal code. OnViewCreated builds the field components and wires their events, then
 * LoadProfileAsync fetches the card info off the UI thread and ApplyProfile copies it into the
 * fields. The birthdate is held in a separate nullable property, filled from the profile or from a
 * date picker, because the field shows only text with a two-digit year. Saving checks the name and
 * postal code, copies every field back into the same UserProfile object and sends it with
 * UpdateCardInfo. After a successful save the user is returned to the previous screen.
 */
using Android.App;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using PririFen.Droid.Code.Components;
using RestaurantApp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IxroVex.Unified;

namespace PririFen.Droid.Code.Settings.Fragments
{
    public class PersonalDataProfileFragment : Fragment
    {
        /// <summary>
        /// Text watcher that fills in the fixed characters of a mask in which 'X' marks a free
        /// position. With "XXXX-XXX", for example, the dash appears automatically after the fourth
        /// digit.
        /// </summary>
        private class MaskWatcher : Java.Lang.Object, Android.Text.ITextWatcher
        {
            /// <summary>
            /// IsRunning blocks re-entry, because the Append and Insert calls inside
            /// AfterTextChanged trigger the watcher again. IsDeleting is set before each change, so
            /// deletions are left alone and the user can erase the dash.
            /// </summary>
            private bool IsRunning { get; set; }

            private bool IsDeleting { get; set; }

            private string Mask { get; set; }

            public MaskWatcher(string mask)
            {
                IsRunning = false;
                IsDeleting = false;

                Mask = mask;
            }

            public void AfterTextChanged(IEditable s)
            {
                if (IsRunning || IsDeleting)
                {
                    return;
                }

                IsRunning = true;
                int length = s.Length();

                // The current length serves as the next mask position. Typing the fourth digit
                // gives length 4, Mask[4] is '-', so '-' is appended to make "1234-". If the dash
                // was deleted and a fifth digit typed, "12345" has length 5, Mask[5] is 'X' and
                // Mask[4] is '-', so the mask's '-' is inserted at index 4, giving "1234-5". Text
                // at or past the mask length is left unchanged.
                if (length > 0 && length < Mask.Length)
                {
                    if (Mask[length] != 'X')
                    {
                        s.Append(Mask[length]);
                    }
                    else if (Mask[length - 1] != 'X')
                    {
                        s.Insert(length - 1, Mask, length - 1, length);
                    }
                }

                IsRunning = false;
            }

            public void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after)
            {
                // A change that removes more characters than it adds counts as a deletion, and the
                // following AfterTextChanged skips it.
                IsDeleting = count > after;
            }

            public void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count)
            {

            }
        }



        private View NameView => View.FindViewById<View>(Resource.Id.profile_name);

        private View BirthdateView => View.FindViewById<View>(Resource.Id.profile_birthdate);

        private View GenderView => View.FindViewById<View>(Resource.Id.profile_gender);

        private View AddressView => View.FindViewById<View>(Resource.Id.profile_address);

        private View PostalCodeView => View.FindViewById<View>(Resource.Id.profile_postal_code);

        private Button SaveButton => View.FindViewById<Button>(Resource.Id.profile_save);

        private TextFieldComponent NameTextField { get; set; }

        private TextFieldComponent BirthdateTextField { get; set; }

        private SpinnerComponent GenderSpinner { get; set; }

        private TextFieldComponent AddressTextField { get; set; }

        private TextFieldComponent PostalCodeTextField { get; set; }

        /// <summary>
        /// Null until a load succeeds; SaveProfileAsync returns at once while it is null.
        /// </summary>
        private LoyaltyClient UserProfile { get; set; }

        /// <summary>
        /// Created once in the constructor, so the same instance is removed and re-added in
        /// OnViewCreated and the postal code field keeps a single registration.
        /// </summary>
        private MaskWatcher PostalCodeWatcher { get; set; }

        /// <summary>
        /// This is the value saved as the date of birth; the field's text only displays it.
        /// </summary>
        private DateTime? Birthdate { get; set; }



        public PersonalDataProfileFragment()
        {
            PostalCodeWatcher = new MaskWatcher("XXXX-XXX");
        }

        private async void LoadProfileAsync()
        {
            // The overlay is shown, GetCardInfo runs on a pool thread, and the profile is applied
            // and the overlay hidden on the UI thread, where the views can be touched.
            RunOnUIThread(() =>
            {
                LoadingComponent.ToggleLoading(true);
            });

            await Task.Run(() =>
            {
                UserProfile = DroidManager.Instance.LoyaltyManager.GetCardInfo();
            });

            RunOnUIThread(() =>
            {
                ApplyProfile();
                LoadingComponent.ToggleLoading(false);
            });
        }

        private void ApplyProfile()
        {
            if (UserProfile == null)
            {
                // Declared before assignment so the callback can dismiss this dialog and then
                // leave the screen.
                AlertDialogError alertDialog = null;
                alertDialog = new AlertDialogError(Activity, GetString(Resource.String.unavailable), GetString(Resource.String.dialog_unable_to_load_message), null, (c, e) =>
                {
                    alertDialog.Dismiss();
                    RequestReturnNavigation();
                });
                alertDialog.Show();
                return;
            }

            // A stored name of "temp" is shown as an empty field.
            NameTextField.Text = (UserProfile.Nome == "temp") ? "" : UserProfile.Nome;
            // A date with a year of 1900 or earlier counts as no birthdate. The field is blank and
            // Birthdate stays null, so saving writes null back to Dn.
            BirthdateTextField.Text = (UserProfile.Dn == null || UserProfile.Dn.Value.Year <= 1900) ? "" : UserProfile.Dn.Value.ToString("dd/MM/yy");
            Birthdate = (UserProfile.Dn == null || UserProfile.Dn.Value.Year <= 1900) ? null : UserProfile.Dn;

            BirthdateTextField.Text = (UserProfile.Dn == null || UserProfile.Dn.Value.Year <= 1900) ? "" : UserProfile.Dn.Value.ToString("dd/MM/yy");
            // Indexes follow the item order set in OnViewCreated: female, male, other. Any other
            // code leaves the spinner's current selection in place.
            switch (UserProfile.Sexo)
            {
                case "F":
                    GenderSpinner.SelectedIndex = 0;
                    break;
                case "M":
                    GenderSpinner.SelectedIndex = 1;
                    break;
                case "U":
                    GenderSpinner.SelectedIndex = 2;
                    break;
            }
            AddressTextField.Text = UserProfile.Rua;
            PostalCodeTextField.Text = UserProfile.CP;
        }

        private async void SaveProfileAsync(string name)
        {
            if (UserProfile == null)
            {
                return;
            }

            RunOnUIThread(() =>
            {
                LoadingComponent.ToggleLoading(true);
            });

            // The edits are written into the loaded UserProfile object itself before the update
            // runs, so it keeps them whether or not UpdateCardInfo succeeds.
            UserProfile.Nome = name;
            UserProfile.Dn = Birthdate;
            // Reverse of the mapping in ApplyProfile; an index outside 0 to 2 keeps the existing
            // Sexo value.
            switch (GenderSpinner.SelectedIndex)
            {
                case 0:
                    UserProfile.Sexo = "F";
                    break;
                case 1:
                    UserProfile.Sexo = "M";
                    break;
                case 2:
                    UserProfile.Sexo = "U";
                    break;
            }
            UserProfile.Rua = AddressTextField.Text;
            UserProfile.CP = PostalCodeTextField.Text;

            bool isSuccess = false;
            await Task.Run(() =>
            {
                isSuccess = DroidManager.Instance.LoyaltyManager.UpdateCardInfo(UserProfile);
            });

            RunOnUIThread(() =>
            {
                LoadingComponent.ToggleLoading(false);

                if (!isSuccess)
                {
                    new AlertDialogError(Activity, GetString(Resource.String.personal_data), GetString(Resource.String.settings_personal_data_profile_dialog_save_error_message), null, null).Show();
                }
                else
                {
                    // Declared before assignment so the button callback can dismiss this dialog
                    // and go back after a successful save.
                    AlertDialogMessage alertDialog = null;
                    alertDialog = new AlertDialogMessage(
                        Activity,
                        GetString(Resource.String.settings_personal_data_profile_dialog_save_success_title),
                        GetString(Resource.String.settings_dialog_save_success_message),
                        null,
                        null,
                        null,
                        (c, e) =>
                    {
                        alertDialog.Dismiss();
                        RequestReturnNavigation();
                    },
                    null,
                    null);
                    alertDialog.Show();
                }
            });
        }

        private void BirthdateTextFieldClickedEvent(object sender, EventArgs e)
        {
            // With no birthdate set, the picker opens on 1 January 2000.
            var referenceDate = Birthdate ?? new DateTime(2000, 1, 1);
            // The Android date picker counts months from 0, hence Month - 1. The chosen date comes
            // back through DatePickerDialogBirthdateSelectedEvent.
            var datePickerDialog = new DatePickerDialog(Context, DatePickerDialogBirthdateSelectedEvent, referenceDate.Year, referenceDate.Month - 1, referenceDate.Day);
            datePickerDialog.DismissEvent += DatePickerDialogBirthdateDismissEvent;
            datePickerDialog.Show();
        }

        private void DatePickerDialogBirthdateSelectedEvent(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            Birthdate = e.Date;
            BirthdateTextField.Text = e.Date.ToString("dd/MM/yy");
        }

        /// <summary>
        /// Runs however the picker closes, whether a date was set or the dialog was cancelled.
        /// </summary>
        private void DatePickerDialogBirthdateDismissEvent(object sender, EventArgs e)
        {
            BirthdateTextField.ToggleLabelState(false);
        }

        private void SaveButtonClickEvent(object sender, EventArgs e)
        {
            // The name must have at least one non-blank character and contain only letters and
            // whitespace, so digits, hyphens and apostrophes are rejected. The value passed on is
            // the CleanName result, not the raw text.
            if (string.IsNullOrWhiteSpace(NameTextField.Text) || !NameTextField.Text.All(query => Char.IsLetter(query) || Char.IsWhiteSpace(query)))
            {
                new AlertDialogError(Activity, GetString(Resource.String.personal_data), GetString(Resource.String.profile_error_invalid_name_message)).Show();
                return;
            }

            var cleanedName = NameTextField.Text.CleanName();

            // The postal code is optional: an empty or blank value passes, and anything else must
            // pass ValidatePortuguesePostalCode.
            if (!string.IsNullOrWhiteSpace(PostalCodeTextField.Text) && !UnifiedUtils.ValidatePortuguesePostalCode(PostalCodeTextField.Text))
            {
                new AlertDialogError(Activity, GetString(Resource.String.personal_data), GetString(Resource.String.settings_personal_data_profile_dialog_postal_code_error_message), null, null).Show();
                return;
            }

            SaveProfileAsync(cleanedName);
        }



        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.PersonalDataProfileFragmentLayout, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            HookHeaderComponent(GetString(Resource.String.profile), false);

            var subtitle = GetString(Resource.String.profile_subtitle);
            if (!string.IsNullOrWhiteSpace(subtitle))
            {
                HeaderComponent.SetSubtitle(subtitle);
            }

            NameTextField = new TextFieldComponent(NameView, false, false);
            NameTextField.TextLabel = GetString(Resource.String.name);
            NameTextField.SetSingleLine(true);

            BirthdateTextField = new TextFieldComponent(BirthdateView, true, false);
            BirthdateTextField.TextLabel = GetString(Resource.String.birthdate);
            // With input type Null the field takes no typing, so the date is set only through the
            // picker opened from Clicked.
            BirthdateTextField.InputType = Android.Text.InputTypes.Null;

            BirthdateTextField.Clicked -= BirthdateTextFieldClickedEvent;
            BirthdateTextField.Clicked += BirthdateTextFieldClickedEvent;

            GenderSpinner = new SpinnerComponent(GenderView, true, false);
            GenderSpinner.TextLabel = GetString(Resource.String.gender);
            GenderSpinner.SetItems(new List<string>() { GetString(Resource.String.female), GetString(Resource.String.male), GetString(Resource.String.other) });

            AddressTextField = new TextFieldComponent(AddressView, false, false);
            AddressTextField.TextLabel = GetString(Resource.String.address);
            AddressTextField.SetSingleLine(true);

            PostalCodeTextField = new TextFieldComponent(PostalCodeView, false, false);
            PostalCodeTextField.TextLabel = GetString(Resource.String.profile_postal_code);
            PostalCodeTextField.InputType = Android.Text.InputTypes.ClassNumber;
            // Eight characters is the length of the "XXXX-XXX" mask, and the key listener accepts
            // only digits and the dash.
            PostalCodeTextField.EditTextMaxChar = 8;
            PostalCodeTextField.KeyListener = DigitsKeyListener.GetInstance("0123456789-");
            PostalCodeTextField.SetSingleLine(true);

            // Removed first so that recreating the view does not attach the same watcher twice;
            // the save handler below follows the same pattern.
            PostalCodeTextField.RemoveTextChangedListener(PostalCodeWatcher);
            PostalCodeTextField.AddTextChangedListener(PostalCodeWatcher);

            SaveButton.Click -= SaveButtonClickEvent;
            SaveButton.Click += SaveButtonClickEvent;

            // Started last so every component exists before ApplyProfile writes into it.
            LoadProfileAsync();
        }
    }
}
