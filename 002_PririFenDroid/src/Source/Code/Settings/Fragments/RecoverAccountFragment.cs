/*
 * Lets a user request an account-recovery email, or shows a stored date in place of the form when
 * the loyalty client already carries one. OnViewCreated sets up the email field and submit
 * handler, then checks the client's DateImported. When that year is after 1999, ApplyData swaps
 * the form for a message and the date. Otherwise, submitting trims and validates the address, and
 * RecoverAccountAsync calls SendLinkEmailAccountToken off the UI thread. Failure offers a button
 * that opens an email app addressed to support; success shows a confirmation whose button returns
 * to the previous screen.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using PririFen.Droid.Code.Components;
using System;
using System.Threading.Tasks;
using IxroVex.Unified;

namespace PririFen.Droid.Code.Settings.Fragments
{
    public class RecoverAccountFragment : Fragment
    {
        private TextView MessageTextView => View.FindViewById<TextView>(Resource.Id.recover_account_message);

        private View EmailView => View.FindViewById<View>(Resource.Id.recover_account_email);

        private LinearLayout DateLayout => View.FindViewById<LinearLayout>(Resource.Id.recover_account_date_layout);

        private TextView DateTextView => View.FindViewById<TextView>(Resource.Id.recover_account_date);

        private Button SubmitButton => View.FindViewById<Button>(Resource.Id.recover_account_submit);

        private TextFieldComponent EmailTextField { get; set; }

        /// <summary>
        /// Hides the email field and submit button and shows the date layout, with the date as
        /// day/month/four-digit year. No new request can be sent from this state.
        /// </summary>
        private void ApplyData(DateTime recoverDate)
        {
            MessageTextView.Text = GetString(Resource.String.recover_account_recovery_message);
            DateTextView.Text = recoverDate.ToString("dd/MM/yyyy");

            EmailView.Visibility = ViewStates.Gone;
            DateLayout.Visibility = ViewStates.Visible;
            SubmitButton.Visibility = ViewStates.Gone;
        }

        private async void RecoverAccountAsync(string email)
        {
            // The overlay is toggled on the UI thread around the background call, and the dialogs
            // are built there after the result is known.
            RunOnUIThread(() =>
            {
                LoadingComponent.ToggleLoading(true);
            });

            bool isSuccess = false;
            await Task.Run(() =>
            {
                isSuccess = DroidManager.Instance.LoyaltyManager.SendLinkEmailAccountToken(email);
            });

            RunOnUIThread(() =>
            {
                LoadingComponent.ToggleLoading(false);

                if (!isSuccess)
                {
                    new AlertDialogMessage(
                        Activity,
                        GetString(Resource.String.recover_account_error_recover_title),
                        GetString(Resource.String.recover_account_error_recover_message),
                        DroidManager.Configuration.AppConfig.AlertConfig.WarningImageDrawable,
                        null,
                        null,
                        null,
                        GetString(Resource.String.recover_account_support),
                        (c, e) =>
                        {
                            // ActionSendto with a bare "mailto:" URI limits the handlers to email
                            // apps. The recipient, subject and body are passed as extras, with
                            // subject and body taken from resources.
                            Intent intent = new Intent(Intent.ActionSendto)
                            .SetData(Android.Net.Uri.Parse("mailto:"))
                            .PutExtra(Intent.ExtraEmail, new string[] { "support@restaurant.example" })
                            .PutExtra(Intent.ExtraSubject, GetString(Resource.String.recover_account_support_email_subject))
                            .PutExtra(Intent.ExtraText, GetString(Resource.String.recover_account_support_email_body));
                            StartActivity(intent);
                        }).Show();
                }
                else
                {
                    // Declared first so the button callback can dismiss this dialog before
                    // navigating back.
                    H3AlertDialog alertDialog = null;
                    alertDialog = new AlertDialogMessage(
                        Activity,
                        GetString(Resource.String.recover_account_success_recover_title),
                        GetString(Resource.String.recover_account_success_recover_message),
                        null,
                        null,
                        null,
                        (c, e) =>
                        {
                            alertDialog.Dismiss();
                            RequestReturnNavigation();
                        },
                        null,
                        null
                    );
                    alertDialog.Show();
                }
            });
        }

        private void SubmitButtonClickedEvent(object sender, EventArgs e)
        {
            // Null text stays null through the ?. call. An address that fails ValidateEmailSimple
            // is dropped with no message shown.
            var email = EmailTextField.Text?.Trim();
            if (!UnifiedUtils.ValidateEmailSimple(email))
            {
                return;
            }

            RecoverAccountAsync(email);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.RecoverAccountFragmentLayout, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            HookHeaderComponent(GetString(Resource.String.recover_account), false);
            HeaderComponent.SetSubtitle(GetString(Resource.String.settings));

            EmailTextField = new TextFieldComponent(EmailView, false, false);
            EmailTextField.TextLabel = GetString(Resource.String.recover_account_email);
            EmailTextField.SetSingleLine(true);

            // Removed before adding so a recreated view does not register the handler twice.
            SubmitButton.Click -= SubmitButtonClickedEvent;
            SubmitButton.Click += SubmitButtonClickedEvent;

            // When DateImported is null the lifted comparison is false and the form stays. Only a
            // year after 1999 switches to the date view, and GetValueOrDefault then reads the
            // non-null value.
            if (DroidManager.Instance.LoyaltyManager.Client.DateImported?.Year > 1999)
            {
                ApplyData(DroidManager.Instance.LoyaltyManager.Client.DateImported.GetValueOrDefault());
            }
        }
    }
}
