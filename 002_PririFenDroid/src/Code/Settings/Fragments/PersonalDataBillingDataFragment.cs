/*
 * Edits the tax number stored in the loyalty profile. OnViewCreated builds the text field, wires
 * its change and Done events and the Save button, and starts LoadUserProfileAsync. That method
 * fetches the profile off the UI thread, and ApplyUserProfile then fills the field. Typing toggles
 * Save by comparing the text against the stored value and checking its length. Saving validates
 * the number, writes it into the profile, sends the whole profile with UpdateCardInfo and returns
 * to the previous screen on success.
 */
using System;
using System.Threading.Tasks;
using Android.Views;
using Android.OS;
using Android.Widget;

using PririFen.Droid.Code.Components;

namespace PririFen.Droid.Code.Settings.Fragments
{
	public class PersonalDataBillingDataFragment : Fragment
	{
        private View TaxNumberView => View.FindViewById<View>(Resource.Id.billing_data_tax_number);

        private Button SaveButton => View.FindViewById<Button>(Resource.Id.billing_data_save);


        /// <summary>
        /// Created in OnViewCreated over TaxNumberView and used by every handler after that.
        /// </summary>
        private TextFieldComponent TaxNumberTextField { get; set; }

        private RestaurantApp.LoyaltyClient UserProfile { get; set; }

        private async void LoadUserProfileAsync()
        {
            RunOnUIThread(() => LoadingComponent.ToggleLoading(true));

            await Task.Run(() => UserProfile = DroidManager.Instance.LoyaltyManager.GetCardInfo());

            RunOnUIThread(() =>
            {
                ApplyUserProfile();
                LoadingComponent.ToggleLoading(false);
            });
        }

        private void ApplyUserProfile()
        {
            // Declaring the dialog before assigning it lets the callback dismiss it; without a
            // profile the user is sent back.
            if (UserProfile is null)
            {
                AlertDialogError alertDialog = null;
                alertDialog = new AlertDialogError(Activity, GetString(Resource.String.unavailable), GetString(Resource.String.dialog_unable_to_load_message), null, (c, e) =>
                {
                    alertDialog.Dismiss();
                    RequestReturnNavigation();
                });
                alertDialog.Show();
                return;
            }

            // A stored "0" is shown as an empty field.
            TaxNumberTextField.Text = UserProfile.Contribuinte == "0" ? "" : UserProfile.Contribuinte;
        }

        private async void SaveProfileAsync()
        {
            // Nothing can be saved before the profile has loaded.
            if (UserProfile is null)
            {
                return;
            }

            RunOnUIThread(() => LoadingComponent.ToggleLoading(true));

            // The text is written into the profile before the call, so it stays there even if the
            // update fails.
            UserProfile.Contribuinte = TaxNumberTextField.Text;

            bool isSuccess = false;
            await Task.Run(() => isSuccess = DroidManager.Instance.LoyaltyManager.UpdateCardInfo(UserProfile));

            RunOnUIThread(() =>
            {
                LoadingComponent.ToggleLoading(false);

                if (!isSuccess)
                {
                    var errorDialog = new AlertDialogError(Activity, GetString(Resource.String.personal_data), GetString(Resource.String.dialog_error_message));
                    errorDialog.Show();
                    return;
                }

                AlertDialogMessage alertDialog = null;
                alertDialog = new AlertDialogMessage(Activity, GetString(Resource.String.settings_personal_data_billing_data_dialog_success_title), GetString(Resource.String.settings_dialog_save_success_message), null, null, null, (c, e) =>
                {
                    alertDialog.Dismiss();
                    RequestReturnNavigation();
                });
                alertDialog.Show();
            });
        }

        private void TaxNumberTextFieldAfterTextChangedEvent(object sender, string e)
        {
            // Save is enabled when the text differs from the stored number and is either empty or
            // exactly 9 characters long. For example, "12345678" keeps Save disabled, adding a
            // ninth digit enables it, and clearing the field enables it when a number was stored.
            SaveButton.Enabled = (e != UserProfile.Contribuinte && ((string.IsNullOrEmpty(e) || e.Length == 9)));
        }

        private void SaveButtonClickEvent(object sender, System.EventArgs e)
        {
            // Blank text skips the check and saves an empty number. Any other text must pass
            // ValidatePortugueseTaxId, or a warning is shown and nothing is sent.
            if (!string.IsNullOrWhiteSpace(TaxNumberTextField.Text) && !IxroVex.Unified.UnifiedUtils.ValidatePortugueseTaxId(TaxNumberTextField.Text))
            {
                var alertDialog = new AlertDialogMessage(Activity, GetString(Resource.String.dialog_invalid_tax_number_title), GetString(Resource.String.dialog_invalid_tax_number_message), DroidManager.Configuration.AppConfig.AlertConfig.WarningImageDrawable);
                alertDialog.Show();
                return;
            }
            SaveProfileAsync();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.PersonalDataBillingDataFragmentLayout, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            HookHeaderComponent(GetString(Resource.String.settings_personal_data_billing_data), false, false);

            var subtitle = GetString(Resource.String.billing_data_subtitle);
            if (!string.IsNullOrWhiteSpace(subtitle))
            {
                HeaderComponent.SetSubtitle(subtitle);
            }

            TaxNumberTextField = new TextFieldComponent(TaxNumberView, false, false);
            TaxNumberTextField.TextLabel = GetString(Resource.String.tax_number);
            TaxNumberTextField.InputType = Android.Text.InputTypes.ClassNumber;
            TaxNumberTextField.AfterTextChanged -= TaxNumberTextFieldAfterTextChangedEvent;
            TaxNumberTextField.AfterTextChanged += TaxNumberTextFieldAfterTextChangedEvent;
            // The keyboard's Done action runs the same handler as the Save button, including
            // validation.
            TaxNumberTextField.Done -= SaveButtonClickEvent;
            TaxNumberTextField.Done += SaveButtonClickEvent;
            SaveButton.Click -= SaveButtonClickEvent;
            SaveButton.Click += SaveButtonClickEvent;

            LoadUserProfileAsync();
        }
    }
}
