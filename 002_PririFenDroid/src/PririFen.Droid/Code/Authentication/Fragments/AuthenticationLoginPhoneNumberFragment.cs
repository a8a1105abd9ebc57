/*
 * Collects a phone number for login and checks that a loyalty card exists for it before moving on.
 * OnViewCreated builds the text field and wires both the keyboard Done action and the forward
 * button to one handler. That handler validates the number and starts the card lookup off the UI
 * thread. If a card is found, the user goes to the password step with the number passed along. If
 * not, a warning appears whose action button opens phone registration instead.
 */
using System;
using PririFen.Droid;
using PririFen.Droid.Code.Authentication;
using PririFen.Droid.Code.Authentication.Fragments;
using PririFen.Droid.Code.Components;
using Android.OS;
using Android.Text;
using Android.Text.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.Core.Widget;
using static PririFen.Droid.Code.Activity;
using Android.Locations;
using RestaurantApp;
using Android.App;
using Android.Content;
using Fragment = AndroidX.Fragment.App.Fragment;
using System.Threading.Tasks;
using IxroVex.Unified;
using Android.Graphics.Drawables;

namespace PririFen.Droid.Code.Authentication.Fragments
{
    public class AuthenticationLoginPhoneNumberFragment : Fragment
    {
        /// <summary>
        /// Each access looks the view up again from the fragment's current View, so it only works
        /// between OnViewCreated and the view's destruction.
        /// </summary>
        private View PhoneNumberView => View.FindViewById<View>(Resource.Id.login_phone_number_input);
        private Button ForwardButton => View.FindViewById<Button>(Resource.Id.login_phone_number_forward);
        private TextFieldComponent PhoneNumberTextField { get; set; }

        /// <summary>
        /// Shows the loading indicator and runs the blocking card lookup on a pool thread. It then
        /// returns to the UI thread to hide the indicator and navigate. Any non-null card counts as
        /// success.
        /// </summary>
        private async void CheckPhoneNumberAsync(string phoneNumber)
        {
            RunOnUIThread(() =>
            {
                LoadingComponent.ToggleLoading(true);
            });

            bool isSuccess = false;

            await Task.Run(() =>
            {
                isSuccess = DroidManager.Instance.LoyaltyManager.GetCardForPhone(phoneNumber) != null;
            });

            RunOnUIThread(() =>
            {
                LoadingComponent.ToggleLoading(false);

                if (!isSuccess)
                {
                    // Declared before it is assigned so the button callback can capture the
                    // variable and dismiss this same dialog before opening registration.
                    H3AlertDialog alertDialog=null;

                    alertDialog=new AlertDialogMessage(Activity, GetString(Resource.String.authentication_phone_error_not_found_title),
                        GetString(Resource.String.authentication_phone_error_not_found_message),
                        DroidManager.Configuration.AppConfig.AlertConfig.WarningImageDrawable, null, null, null,
                        GetString(Resource.String.authentication_phone_register), (c, e) =>
                        {
                            alertDialog.Dismiss();
                            RequestNavigationTo(new AuthenticationRegistrationPhoneNumberFragment(), null, true,TransitionAnimation.SlideRight);
                        });

                    alertDialog.Show();

                    // Returning here stops the password step from also opening when no card was
                    // found.
                    return;
                }

                RequestNavigationTo(new AuthenticationLoginPasswordFragment(phoneNumber), null, true,TransitionAnimation.SlideRight);
            });
        }

        private void PhoneNumberTextFieldAfterTextChangedEvent(object sender, string e)
        {
            // Enables moving on only at exactly nine characters, so a nine-character entry enables
            // the button and an eight-character one disables it.
            ForwardButton.Enabled = e.Length == 9;
        }

        private void ForwardButtonClickEvent(object sender, EventArgs e)
        {
            string phoneNumber = PhoneNumberTextField.Text;

            // The button state only checks length, so the content is validated again here. A
            // failure shows a warning with no action and stops before the lookup.
            if (!UnifiedUtils.ValidatePortuguesePhoneNumber(phoneNumber))
            {
                new AlertDialogMessage(Activity, GetString(Resource.String.dialog_invalid_phone_number_title),
                    GetString(Resource.String.dialog_invalid_phone_number_message),
                    DroidManager.Configuration.AppConfig.AlertConfig.WarningImageDrawable, null, null, null,
                    null, null).Show();

                return;
            }
            
            CheckPhoneNumberAsync(phoneNumber);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.AuthenticationLoginPhoneNumberFragmentLayout, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            HookHeaderComponent(GetString(Resource.String.authentication_phone_title));

            string subtitle = GetString(Resource.String.authentication_phone_subtitle);

            if (!string.IsNullOrWhiteSpace(subtitle))
            {
                HeaderComponent.SetSubtitle(subtitle);
            }

            PhoneNumberTextField = new TextFieldComponent(PhoneNumberView)
            {
                TextLabel = GetString(Resource.String.phone_number),
                TextPrefix = "+351",
                InputType = InputTypes.ClassPhone
            };

            // Each handler is removed before it is added, so running OnViewCreated again leaves a
            // single subscription and the handler does not fire twice.
            PhoneNumberTextField.AfterTextChanged -= PhoneNumberTextFieldAfterTextChangedEvent;
            PhoneNumberTextField.AfterTextChanged += PhoneNumberTextFieldAfterTextChangedEvent;

            PhoneNumberTextField.Done -= ForwardButtonClickEvent;
            PhoneNumberTextField.Done += ForwardButtonClickEvent;

            ForwardButton.Click -= ForwardButtonClickEvent;
            ForwardButton.Click += ForwardButtonClickEvent;
        }
    }
}
