/*
 * First step of a password change: checks the current password with the server before moving on.
 * OnViewCreated builds the password field and wires its change and Done events and the Forward
 * button. ValidatePasswordAsync then calls ChangePassword off the UI thread. Only on Success does
 * it open PersonalDataChangePasswordNewFragment, passing it the typed password.
 */
using Android.Views;
using Android.OS;
using Android.Widget;

using PririFen.Droid.Code.Components;
using System.Threading.Tasks;
using static PririFen.Droid.Code.Activity;

namespace PririFen.Droid.Code.Settings.Fragments
{
    public class PersonalDataChangePasswordFragment : Fragment
    {
        private View CurrentPasswordView => View.FindViewById<View>(Resource.Id.change_password_current);

        private Button ForwardButton => View.FindViewById<Button>(Resource.Id.change_password_forward);


        private TextFieldComponent CurrentPasswordTextField { get; set; }

        private async void ValidatePasswordAsync()
        {
            RunOnUIThread(() => LoadingComponent.ToggleLoading(true));

            // Starts as GeneralError and is replaced by the value the call returns.
            RestaurantApp.Loyalty.ChangePasswordResult result = RestaurantApp.Loyalty.ChangePasswordResult.GeneralError;
            // The typed text is passed as both arguments, and the result is read as a check of the
            // current password.
            await Task.Run(() => result = DroidManager.Instance.LoyaltyManager.ChangePassword(CurrentPasswordTextField.Text, CurrentPasswordTextField.Text));

            RunOnUIThread(() =>
            {
                LoadingComponent.ToggleLoading(false);

                // Any result other than Success shows the error, and the user stays on this
                // screen.
                if (result != RestaurantApp.Loyalty.ChangePasswordResult.Success)
                {
                    var alertDialog = new AlertDialogError(Activity, GetString(Resource.String.settings_personal_data_change_password), GetString(Resource.String.settings_personal_data_change_password_dialog_error_current_message));
                    alertDialog.Show();
                    return;
                }

                // The current password is handed on to the next screen, which opens with a right
                // slide.
                RequestNavigationTo(new PersonalDataChangePasswordNewFragment(CurrentPasswordTextField.Text), null, true, TransitionAnimation.SlideRight);
            });
        }

        private void CurrentPasswordTextFieldAfterTextChangedEvent(object sender, string e)
        {
            // Forward stays disabled for empty or whitespace-only text.
            if (string.IsNullOrWhiteSpace(e))
            {
                ForwardButton.Enabled = false;
                return;
            }
            ForwardButton.Enabled = true;
        }

        private void ForwardButtonClickEvent(object sender, System.EventArgs e)
        {
            ValidatePasswordAsync();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.PersonalDataChangePasswordFragmentLayout, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            HookHeaderComponent(GetString(Resource.String.settings_personal_data_change_password), false, false);

            var subtitle = GetString(Resource.String.change_password_subtitle);
            if (!string.IsNullOrWhiteSpace(subtitle))
            {
                HeaderComponent.SetSubtitle(subtitle);
            }

            CurrentPasswordTextField = new TextFieldComponent(CurrentPasswordView, false, false);
            CurrentPasswordTextField.TextLabel = GetString(Resource.String.settings_personal_data_change_password_current);
            CurrentPasswordTextField.InputType = Android.Text.InputTypes.TextVariationPassword;
            CurrentPasswordTextField.AfterTextChanged -= CurrentPasswordTextFieldAfterTextChangedEvent;
            CurrentPasswordTextField.AfterTextChanged += CurrentPasswordTextFieldAfterTextChangedEvent;
            // Done on the keyboard runs the same validation as pressing Forward.
            CurrentPasswordTextField.Done -= ForwardButtonClickEvent;
            CurrentPasswordTextField.Done += ForwardButtonClickEvent;
            ForwardButton.Click -= ForwardButtonClickEvent;
            ForwardButton.Click += ForwardButtonClickEvent;
        }
    }
}
