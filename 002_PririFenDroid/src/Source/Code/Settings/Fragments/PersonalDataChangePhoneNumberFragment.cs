/*
 * Shows the user's current mobile number and collects a new one before passing control to a
 * verification screen. OnViewCreated builds the input field and wires its events. It then starts
 * LoadUserProfileAsync, which fetches the loyalty profile off the UI thread so ApplyUserProfile
 * can render the number in groups of three. Typing enables the forward button only at nine
 * characters. The button or the keyboard's done action checks the number as Portuguese, then
 * SubmitPhoneNumberAsync asks the manager for a validation code and, on success, opens
 * PersonalDataChangePhoneNumberAuthenticationFragment with the number and that code.
 */
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.Content.Resources;
using static PririFen.Droid.Code.Activity;
using PririFen.Droid.Code.Components;
using RestaurantApp;
using System;
using System.Linq;
using System.Threading.Tasks;
using IxroVex.Unified;

namespace PririFen.Droid.Code.Settings.Fragments
{
    public class PersonalDataChangePhoneNumberFragment : Fragment
    {
        /// <summary>
        /// Each of these view properties calls FindViewById on every access, so they can only be
        /// used once the fragment's view exists, from OnViewCreated onward.
        /// </summary>
        private TextView CurrentPhoneNumberMessageTextView => View.FindViewById<TextView>(Resource.Id.change_phone_number_current);

        private TextView CurrentPhoneNumberTextView => View.FindViewById<TextView>(Resource.Id.change_phone_number_current_phone);

        private View NewPhoneNumberView => View.FindViewById<View>(Resource.Id.change_phone_number_new);

        private Button ForwardButton => View.FindViewById<Button>(Resource.Id.change_phone_number_forward);

        private TextFieldComponent NewPhoneNumberTextField { get; set; }

        /// <summary>
        /// Null until the load finishes, and still null if GetCardInfo returns null;
        /// ApplyUserProfile then shows an error and leaves the screen.
        /// </summary>
        private LoyaltyClient UserProfile { get; set; }

        private async void LoadUserProfileAsync()
        {
            // The loading overlay is switched on the UI thread and the card lookup runs on a pool
            // thread. The result is then applied back on the UI thread, and the overlay is hidden
            // only after ApplyUserProfile has run.
            RunOnUIThread(() => { LoadingComponent.ToggleLoading(true); });

            await Task.Run(() =>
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
            if (UserProfile == null)
            {
                // Declared as null first so the button callback can capture the variable and
                // dismiss this same dialog before navigating back.
                AlertDialogError alertDialog = null;
                alertDialog = new AlertDialogError(Activity, GetString(Resource.String.unavailable), GetString(Resource.String.dialog_unable_to_load_message), null, (c, e) =>
                {
                    alertDialog.Dismiss();
                    RequestReturnNavigation();
                });
                alertDialog.Show();
                return;
            }

            var currentPhoneNumber = "";

            // Builds the number from right to left and puts a space before each full group of
            // three. "912345678" becomes " 912 345 678" and, after Trim, "912 345 678"; a
            // ten-digit value gives "1 912 345 678". A missing or blank number stays empty.
            if (!string.IsNullOrWhiteSpace(UserProfile.Telemovel))
            {
                int split = 3;
                foreach (var character in UserProfile.Telemovel.Reverse())
                {
                    currentPhoneNumber = character + currentPhoneNumber;

                    if (--split <= 0)
                    {
                        split = 3;

                        currentPhoneNumber = " " + currentPhoneNumber;
                    }
                }
            }

            currentPhoneNumber = currentPhoneNumber.Trim();

            // When the message view is hidden, the plain number view gets the text. Otherwise the
            // number is placed into the formatted header message and highlighted in place.
            if (CurrentPhoneNumberMessageTextView.Visibility != ViewStates.Visible)
            {
                CurrentPhoneNumberTextView.Text = currentPhoneNumber;
            }
            else
            {
                var headerMessage = string.Format(GetString(Resource.String.change_phone_number_current_message), currentPhoneNumber);
                // The number is searched for inside the finished message so the colour and bold
                // spans cover exactly its characters. The exclusive-exclusive span type keeps the
                // style from extending to text inserted at the span edges.
                int boldMessageStart = headerMessage.IndexOf(currentPhoneNumber);

                SpannableString headerText = new SpannableString(headerMessage);
                headerText.SetSpan(new ForegroundColorSpan(DroidManager.Configuration.AppConfig.Color_1), boldMessageStart, boldMessageStart + currentPhoneNumber.Length, SpanTypes.ExclusiveExclusive);
                headerText.SetSpan(Utils.GetTypefaceSpan(ResourcesCompat.GetFont(Activity, Resource.Font.font_bold)), boldMessageStart, boldMessageStart + currentPhoneNumber.Length, SpanTypes.ExclusiveExclusive);

                CurrentPhoneNumberMessageTextView.SetText(headerText, TextView.BufferType.Spannable);
            }
        }

        private async void SubmitPhoneNumberAsync()
        {
            RunOnUIThread(() => { LoadingComponent.ToggleLoading(true); });

            // Both values are written inside the background task and read only after the await, in
            // the UI callback.
            bool isSuccess = false;
            string validationCode = "";
            await Task.Run(() =>
            {
                isSuccess = DroidManager.Instance.ValidateNewUserName(NewPhoneNumberTextField.Text, out validationCode, 5);
            });

            RunOnUIThread(() =>
            {
                LoadingComponent.ToggleLoading(false);

                // Any false result shows the existing-number error dialog and keeps the user on
                // this screen.
                if (!isSuccess)
                {
                    new AlertDialogError(Activity, GetString(Resource.String.phone_number), GetString(Resource.String.settings_personal_data_change_phone_number_dialog_error_existing_number_message)).Show();

                    return;
                }

                // The typed number and the validation code returned by the manager are handed to
                // the next screen, which is pushed with a slide-right transition.
                RequestNavigationTo(new PersonalDataChangePhoneNumberAuthenticationFragment(NewPhoneNumberTextField.Text, validationCode), null, true, TransitionAnimation.SlideRight);
            });
        }

        private void NewPhoneNumberTextFieldAfterTextChangedEvent(object sender, string e)
        {
            // This is only a length check: exactly nine characters enables the button, and the
            // content itself is validated when the user submits.
            ForwardButton.Enabled = e.Length == 9;
        }

        private void ForwardButtonClickEvent(object sender, EventArgs e)
        {
            // Reached from both the button and the field's Done action. The Done path is not gated
            // by the nine-character enabling, so this check is what stops invalid input there.
            if (!UnifiedUtils.ValidatePortuguesePhoneNumber(NewPhoneNumberTextField.Text))
            {
                new AlertDialogMessage(
                    Activity,
                    GetString(Resource.String.dialog_invalid_phone_number_title),
                    GetString(Resource.String.dialog_invalid_phone_number_message),
                    DroidManager.Configuration.AppConfig.AlertConfig.WarningImageDrawable).Show();

                return;
            }

            SubmitPhoneNumberAsync();
        }



        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.PersonalDataChangePhoneNumberFragmentLayout, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            HookHeaderComponent(GetString(Resource.String.settings_personal_data_change_phone_number), false);

            var subtitle = GetString(Resource.String.change_phone_number_subtitle);
            if (!string.IsNullOrWhiteSpace(subtitle))
            {
                HeaderComponent.SetSubtitle(subtitle);
            }

            NewPhoneNumberTextField = new TextFieldComponent(NewPhoneNumberView, false, false);
            NewPhoneNumberTextField.TextLabel = GetString(Resource.String.change_phone_number_new_phone);
            NewPhoneNumberTextField.TextPrefix = "+351";
            NewPhoneNumberTextField.InputType = Android.Text.InputTypes.ClassPhone;

            // Each handler is removed before it is added, so a repeated OnViewCreated on this
            // fragment instance does not leave it subscribed, and fired, twice.
            NewPhoneNumberTextField.AfterTextChanged -= NewPhoneNumberTextFieldAfterTextChangedEvent;
            NewPhoneNumberTextField.AfterTextChanged += NewPhoneNumberTextFieldAfterTextChangedEvent;

            NewPhoneNumberTextField.Done -= ForwardButtonClickEvent;
            NewPhoneNumberTextField.Done += ForwardButtonClickEvent;

            ForwardButton.Click -= ForwardButtonClickEvent;
            ForwardButton.Click += ForwardButtonClickEvent;

            // Started last so the field and its handlers exist before the profile result is
            // applied.
            LoadUserProfileAsync();
        }
    }
}
