/*
 * Asks the user for an invoice code after registration and submits it to the loyalty manager as a
 * transaction QR code. On success, or when the user chooses Ignore, the pending-settings flag is
 * cleared and the main app is started. The user profile is either passed in or loaded by
 * GetCardInfo on a background thread; a null profile shows an error dialog that navigates back.
 * Save is enabled only while the field holds non-blank text, and the keyboard Done action uses the
 * same save handler.
 */
using Android.OS;
using Android.Views;
using Android.Widget;

using AndroidX.Fragment.App;

using PririFen.Droid.Code.Components;

using RestaurantApp;

using System;

namespace PririFen.Droid.Code.Settings.Fragments
{
    /// <summary>
    /// The authentication registration invoice fragment.
    /// </summary>
    public class AuthenticationRegistrationInvoiceFragment : Fragment
    {
        #region UI Elements

        private Android.Views.View InvoiceView => View.FindViewById<Android.Views.View>(Resource.Id.invoice_input);
        private Button SaveButton => View.FindViewById<Button>(Resource.Id.invoice_save);
        private Button IgnoreButton => View.FindViewById<Button>(Resource.Id.invoice_ignore);

        #endregion

        #region Properties

        /// <summary>
        /// Created in OnViewCreated; both the Save handler and ExecuteProcessInvoice read its Text.
        /// </summary>
        private TextFieldComponent InvoiceTextField { get; set; }

        /// <summary>
        /// Passed in by the constructor or loaded; this fragment only checks whether it is null.
        /// </summary>
        private LoyaltyClient UserProfile { get; set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PririFen.Droid.Code.Settings.Fragments.AuthenticationRegistrationInvoiceFragment"/> class.
        /// </summary>
        /// <param name="userProfile">User profile.</param>
        public AuthenticationRegistrationInvoiceFragment(LoyaltyClient userProfile = null)
        {
            UserProfile = userProfile;
        }

        #endregion

        #region Data

        /// <summary>
        /// GetCardInfo runs off the UI thread. The result check and hiding the spinner then happen
        /// back on the UI thread.
        /// </summary>
        private async void LoadUserProfileAsync()
        {
            RunOnUIThread(() => LoadingComponent.ToggleLoading(true));

            await System.Threading.Tasks.Task.Run(() => 
            {
                UserProfile = DroidManager.Instance.LoyaltyManager.GetCardInfo();
            });

            RunOnUIThread(() => 
            {
                ApplyUserProfile();
                LoadingComponent.ToggleLoading(false);
            });
        }

        private void ApplyUserProfile()
        {
            // Nothing could be loaded, so the dialog's button dismisses it and navigates back.
            if (UserProfile == null)
            {
                AlertDialogError alertDialog = null;
                alertDialog = new AlertDialogError(Activity,
                                                   GetString(Resource.String.unavailable),
                                                   GetString(Resource.String.dialog_unable_to_load_message),
                                                   null,
                                                   (c, e) =>
                                                   {
                                                       alertDialog.Dismiss();
                                                       RequestReturnNavigation();
                                                   });
                alertDialog.Show();
                return;
            }
        }

        /// <summary>
        /// isSuccess is written by the worker and read only after the await, so the result is
        /// complete when it is checked.
        /// </summary>
        private async void ExecuteProcessInvoice()
        {
            RunOnUIThread(() => LoadingComponent.ToggleLoading(true));

            bool isSuccess = false;

            await System.Threading.Tasks.Task.Run(() => 
            {
                isSuccess = DroidManager.Instance.LoyaltyManager.RegisterTransactionQRCode(InvoiceTextField.Text);
            });

            RunOnUIThread(() => 
            {
                LoadingComponent.ToggleLoading(false);
                // On failure the user stays on this page with the entered text and can retry.
                if (!isSuccess)
                {
                    new AlertDialogError(Activity, 
                                         GetString(Resource.String.authentication_Invoice_Error_Title), 
                                         GetString(Resource.String.authentication_Invoice_Error_Message), 
                                         null, 
                                         null).Show();
                    return;
                }
                
                // Success ends the flow in the same way as Ignore: the pending-settings flag is
                // cleared, then StartMainApp(true) is called.
                FooterComponent.HasPendingSettings = false;
                Activity.StartMainApp(true);

            });           
        }

        #endregion

        #region Events

        private void InvoiceTextFieldAfterTextChangedEvent(object sender, string e)
        {
            // Blank or whitespace-only text disables Save.
            SaveButton.Enabled = !string.IsNullOrWhiteSpace(e);
        }

        private void SaveButtonClickEvent(object sender, EventArgs e)
        {
            // The keyboard Done action reaches this handler even while the Save button is
            // disabled, so this check guards that path.
            if (string.IsNullOrEmpty(InvoiceTextField.Text))
            {
                new AlertDialogError(Activity,
                                     GetString(Resource.String.authentication_Invoice_Error_Title),
                                     GetString(Resource.String.authentication_Invoice_Error_Message),
                                     null,
                                     null).Show();

                return;
            }

            ExecuteProcessInvoice();
        }

        private void IgnoreButtonClickEvent(object sender, EventArgs e)
        {
            // Skips the invoice entirely; the registration call is never made.
            FooterComponent.HasPendingSettings = false;
            Activity.StartMainApp(true);
        }
        #endregion

        #region Fragment overrides

        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.AuthenticationRegistrationInvoiceFragmentLayout, container, false);
        }

        public override void OnViewCreated(Android.Views.View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            HookHeaderComponent(GetString(Resource.String.registration_invoice_title), false, false);

            string subTitle = GetString(Resource.String.registration_invoice_subtitle);
            if (!string.IsNullOrWhiteSpace(subTitle))
            {
                HeaderComponent.SetSubtitle(subTitle);
            }

            InvoiceTextField = new TextFieldComponent(InvoiceView);
            InvoiceTextField.TextLabel = GetString(Resource.String.authentication_Invoice_Label);
            InvoiceTextField.SetSingleLine(true);
            InvoiceTextField.AfterTextChanged -= InvoiceTextFieldAfterTextChangedEvent;
            InvoiceTextField.AfterTextChanged += InvoiceTextFieldAfterTextChangedEvent;
            // Done on the keyboard is bound to the same handler as the Save button.
            InvoiceTextField.Done -= SaveButtonClickEvent;
            InvoiceTextField.Done += SaveButtonClickEvent;

            SaveButton.Click -= SaveButtonClickEvent;
            SaveButton.Click += SaveButtonClickEvent;
            IgnoreButton.Click -= IgnoreButtonClickEvent;
            IgnoreButton.Click += IgnoreButtonClickEvent;

            // Without a profile from the constructor, the page loads one. Otherwise it only checks
            // the profile it has.
            if (UserProfile == null)
            {
                LoadUserProfileAsync();
            }
            else
            {
                ApplyUserProfile();
            }
        }
        #endregion
    }
}
