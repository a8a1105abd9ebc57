/*
 * Second login step: signs in with the password typed here and the phone number given to the
 * constructor, through the loyalty manager. OnCreateView inflates the layout; OnViewCreated then
 * sets the header, builds the password field over PasswordView and wires its text change and Done
 * events and the forward button's click. The button is enabled only while the field holds text.
 * Click and Done both lead to LoginAsync, which shows the loading indicator, runs the login off
 * the UI thread, then opens the main app or clears the field and shows an error.
 */
using System;
using System.Threading.Tasks;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using PririFen.Droid.Code.Components;

namespace PririFen.Droid.Code.Authentication.Fragments
{
    /// <summary>
    /// Login 2/2: the password of the card of the phone number given on the previous screen.
    /// </summary>
    public class AuthenticationLoginPasswordFragment : Fragment
    {
        /// <summary>
        /// Looked up in View on each access, so these work only once the view exists, from
        /// OnViewCreated on.
        /// </summary>
        private View PasswordView => View.FindViewById<View>(Resource.Id.login_password_input);
        private Button ForwardButton => View.FindViewById<Button>(Resource.Id.login_password_forward);
        private TextFieldComponent PasswordTextField { get; set; }
        private string PhoneNumber { get; set; }

        public AuthenticationLoginPasswordFragment(string phoneNumber)
        {
            PhoneNumber = phoneNumber;
        }

        private async void LoginAsync(string password)
        {
            RunOnUIThread(() =>
            {
                LoadingComponent.ToggleLoading(true);
            });

            bool isSuccess = false;

            // The blocking login call runs on a worker thread so the UI thread stays free;
            // isSuccess is set there and read only after the await.
            await Task.Run(() =>
            {
                isSuccess = DroidManager.Instance.LoyaltyManager.LoginWithPhone(PhoneNumber, password);
            });

            RunOnUIThread(() =>
            {
                LoadingComponent.ToggleLoading(false);

                // A failed login clears the field and stays on this screen; only a success moves
                // on to the main app.
                if (!isSuccess)
                {
                    PasswordTextField.Text = "";

                    new AlertDialogError(Activity, GetString(Resource.String.login_password_error_title),
                        GetString(Resource.String.login_password_error_message)).Show();

                    return;
                }

                Activity.StartMainApp(true);
            });
        }

        private void PasswordTextFieldAfterTextChangedEvent(object sender, string e)
        {
            ForwardButton.Enabled = !string.IsNullOrEmpty(e);
        }

        /// <summary>
        /// The keyboard's Done action also reaches this handler and does not depend on whether
        /// ForwardButton is enabled, so an empty password is checked again here.
        /// </summary>
        private void ForwardButtonClickEvent(object sender, EventArgs e)
        {
            string password = PasswordTextField.Text;

            if (string.IsNullOrEmpty(password))
            {
                return;
            }

            LoginAsync(password);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.AuthenticationLoginPasswordFragmentLayout, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            HookHeaderComponent(GetString(Resource.String.login_password_title));

            string subtitle = GetString(Resource.String.login_password_subtitle);

            if (!string.IsNullOrWhiteSpace(subtitle))
            {
                HeaderComponent.SetSubtitle(subtitle);
            }

            PasswordTextField = new TextFieldComponent(PasswordView, false, false)
            {
                TextLabel = GetString(Resource.String.password)
            };

            PasswordTextField.SetSingleLine(true);
            PasswordTextField.InputType = InputTypes.TextVariationPassword;

            // Removing each handler before adding it leaves one subscription per event, even if
            // this runs again on the same objects.
            PasswordTextField.AfterTextChanged -= PasswordTextFieldAfterTextChangedEvent;
            PasswordTextField.AfterTextChanged += PasswordTextFieldAfterTextChangedEvent;

            PasswordTextField.Done -= ForwardButtonClickEvent;
            PasswordTextField.Done += ForwardButtonClickEvent;

            ForwardButton.Click -= ForwardButtonClickEvent;
            ForwardButton.Click += ForwardButtonClickEvent;
        }
    }
}
