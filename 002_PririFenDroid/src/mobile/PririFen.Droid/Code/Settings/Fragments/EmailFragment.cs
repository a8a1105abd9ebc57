/*
 * Edits the client's email and Facebook, Instagram and Twitter identifiers and saves them through
 * UpdateCardInfo. There are two modes. A profile passed to the constructor marks the
 * authentication flow, which continues to the invoice fragment after saving. Otherwise the profile
 * is loaded by GetCardInfo, and a successful save shows a message and navigates back. Save is
 * enabled only while the email is non-blank and at least one field differs from the loaded
 * profile. Pressing it validates the trimmed email before the profile object is updated and sent.
 */
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;

using AndroidX.Fragment.App;

using PririFen.Droid.Code.Components;

using RestaurantApp;

using System;
using Unified.Droid.Extensions;
using IxroVex.Unified;

namespace PririFen.Droid.Code.Settings.Fragments
{
    /// <summary>
    /// The fragment responsible for editing the email and identifiers (Facebook, Instagram, Twitter)
    /// </summary>
    public class EmailFragment : Fragment
    {
        #region UI Elements

        private Android.Views.View EmailView => View.FindViewById<Android.Views.View>(Resource.Id.email_input);
        private Android.Views.View FacebookView => View.FindViewById<Android.Views.View>(Resource.Id.Facebook_input);
        private Android.Views.View InstagramView => View.FindViewById<Android.Views.View>(Resource.Id.Instagram_input);
        private Android.Views.View TwitterView => View.FindViewById<Android.Views.View>(Resource.Id.Twitter_input);
        private Button SaveButton => View.FindViewById<Button>(Resource.Id.email_save);

        #endregion

        #region Properties 

        private TextFieldComponent EmailTextField { get; set; }
        private TextFieldComponent FacebookTextField { get; set; }
        private TextFieldComponent InstagramTextField { get; set; }
        private TextFieldComponent TwitterTextField { get; set; }

        /// <summary>
        /// Serves two roles: it holds the baseline values that UpdateSaveButtonState compares
        /// against, and it is the object that SaveUserProfileAsync modifies and sends.
        /// </summary>
        private LoyaltyClient UserProfile { get; set; }

        /// <summary>
        /// True only when the constructor receives a profile. It picks the subtitle, the Save text
        /// and where the page goes after a successful save.
        /// </summary>
        private bool IsAuthentication { get; set; }

        #endregion

        #region Constructors

        public EmailFragment(LoyaltyClient userProfile = null)
        {
            UserProfile = userProfile;
            if(userProfile != null)
            {
                IsAuthentication = true;
            }
        }

        #endregion


        #region Data

        /// <summary>
        /// GetCardInfo runs off the UI thread; filling the fields and hiding the spinner then
        /// happen on the UI thread.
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
            // A null profile shows a dialog whose button dismisses it and navigates back, leaving
            // the fields empty.
            if (UserProfile == null)
            {
                AlertDialogError alertDialog = null;
                alertDialog = new AlertDialogError(Activity, 
                                                   GetString(Resource.String.unavailable),
                                                   GetString(Resource.String.dialog_unable_to_load_message),
                                                   null, 
                                                   (c, e) => {
                                                       alertDialog.Dismiss();
                                                       RequestReturnNavigation();
                                                   });
                alertDialog.Show();
                return;
            }

            // Copies the stored values into the four fields. These values are the baseline that
            // Differs compares against.
            EmailTextField.Text = UserProfile.Email;
            FacebookTextField.Text = UserProfile.Facebook;
            InstagramTextField.Text = UserProfile.Instagram;
            TwitterTextField.Text = UserProfile.Twitter;
        }

        private async void SaveUserProfileAsync(string email, string facebook, string instagram, string twitter)
        {
            RunOnUIThread(() => LoadingComponent.ToggleLoading(true));
            
            // The new values are written into the shared profile before the update call. They stay
            // there even if the update reports failure, and later Save-state checks compare
            // against them.
            UserProfile.Email = email;
            UserProfile.Facebook = facebook;
            UserProfile.Instagram = instagram;
            UserProfile.Twitter = twitter;

            bool isSuccess = false;

            await System.Threading.Tasks.Task.Run(() => 
            {
                isSuccess = DroidManager.Instance.LoyaltyManager.UpdateCardInfo(UserProfile);
            });

            RunOnUIThread(() => 
            {
                LoadingComponent.ToggleLoading(false);

                // On failure the page stays open with the entered values.
                if (!isSuccess)
                {
                    new AlertDialogError(Activity, 
                                         GetString(Resource.String.email), 
                                         GetString(Resource.String.dialog_error_message), 
                                         null, 
                                         null).Show();

                    return;
                }

                // In the authentication flow, the same profile object is handed to the invoice
                // fragment, so that fragment does not load it again.
                FooterComponent.HasPendingSettings = false;
                if (IsAuthentication)
                {
                    RequestNavigationTo(new AuthenticationRegistrationInvoiceFragment(UserProfile));
                    return;
                }
                else
                {
                    AlertDialogMessage alertDialog = null;
                    // The dialog's button both dismisses it and navigates back, so the user
                    // returns only after acknowledging the save.
                    alertDialog = new AlertDialogMessage(Activity,
                                                         GetString(Resource.String.email_dialog_success_title),
                                                         GetString(Resource.String.settings_dialog_save_success_message),
                                                         null,
                                                         null,
                                                         null,
                                                         (c, e) => 
                                                         {
                                                             alertDialog.Dismiss();
                                                             RequestReturnNavigation();
                                                         });
                    alertDialog.Show();
                }
            });            
        }
        #endregion

        #region Events

        /// <summary>
        /// All four change handlers recompute the same combined Save state.
        /// </summary>
        private void EmailTextFieldAfterTextChangedEvent(object sender, string e) => UpdateSaveButtonState();
        private void FacebookTextFieldAfterTextChangeEvent(object sender, string e) => UpdateSaveButtonState();
        private void InstagramTextFieldAfterTextChangeEvent(object sender, string e) => UpdateSaveButtonState();
        private void TwitterTextFieldAfterTextChangeEvent(object sender, string e) => UpdateSaveButtonState();

        /// <summary>
        /// Null and empty count as equal: Differs(null, "") is false, while Differs("a", null) is
        /// true.
        /// </summary>
        private static bool Differs(string a, string b) => (a ?? string.Empty) != (b ?? string.Empty);

        private void UpdateSaveButtonState()
        {
            // For example, if the stored email is unchanged and only Twitter is edited, Save is
            // enabled. Clearing the email disables Save regardless of the other fields.
            SaveButton.Enabled = !string.IsNullOrWhiteSpace(EmailTextField.Text)
                                 && (Differs(EmailTextField.Text, UserProfile.Email)
                                     || Differs(FacebookTextField.Text, UserProfile.Facebook)
                                     || Differs(InstagramTextField.Text, UserProfile.Instagram)
                                     || Differs(TwitterTextField.Text, UserProfile.Twitter));
        }

        private void SaveButtonClickEvent(object sender, EventArgs e)
        {
            // Only the email is trimmed before validation and saving; the other three fields are
            // sent as typed.
            string email = EmailTextField.Text?.Trim();
            // An invalid email shows a warning dialog and nothing is saved.
            if (!UnifiedUtils.ValidateEmailSimple(email))
            {
                new AlertDialogMessage(Activity,
                                       GetString(Resource.String.email_dialog_error_invalid_email_title),
                                       GetString(Resource.String.email_dialog_error_invalid_email_message),
                                       DroidManager.Configuration.AppConfig.AlertConfig.WarningImageDrawable,
                                       null, null, null, null, null).Show();
                return;
            }

            SaveUserProfileAsync(email, FacebookTextField.Text, InstagramTextField.Text, TwitterTextField.Text);
        }

        #endregion

        #region Fragment overrides

        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.EmailFragmentLayout, container, false);
        }

        public override void OnViewCreated(Android.Views.View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            HookHeaderComponent(GetString(Resource.String.email_title), false, false);


            // The subtitle depends on the mode and is shown only when the resource text is not
            // blank.
            string subTitle = GetString(IsAuthentication ? Resource.String.email_login_subtitle : Resource.String.email_personal_data_subtitle);
            if (!string.IsNullOrWhiteSpace(subTitle))
            {
                HeaderComponent.SetSubtitle(subTitle);
            }

            FacebookTextField = new TextFieldComponent(FacebookView);
            FacebookTextField.TextLabel = GetString(Resource.String.Facebook);
            FacebookTextField.SetSingleLine(true);

            InstagramTextField = new TextFieldComponent(InstagramView);
            InstagramTextField.TextLabel = GetString(Resource.String.Instagram);
            InstagramTextField.SetSingleLine(true);

            TwitterTextField = new TextFieldComponent(TwitterView);
            TwitterTextField.TextLabel = GetString(Resource.String.Twitter);
            TwitterTextField.SetSingleLine(true);

            EmailTextField = new TextFieldComponent(EmailView);
            EmailTextField.TextLabel = GetString(Resource.String.email);
            // The email input type asks the keyboard for an email address layout.
            EmailTextField.InputType = InputTypes.TextVariationEmailAddress;
            EmailTextField.SetSingleLine(true);

            EmailTextField.AfterTextChanged -= EmailTextFieldAfterTextChangedEvent;
            EmailTextField.AfterTextChanged += EmailTextFieldAfterTextChangedEvent;
            FacebookTextField.AfterTextChanged -= FacebookTextFieldAfterTextChangeEvent;
            FacebookTextField.AfterTextChanged += FacebookTextFieldAfterTextChangeEvent;
            InstagramTextField.AfterTextChanged -= InstagramTextFieldAfterTextChangeEvent;
            InstagramTextField.AfterTextChanged += InstagramTextFieldAfterTextChangeEvent;
            TwitterTextField.AfterTextChanged -= TwitterTextFieldAfterTextChangeEvent;
            TwitterTextField.AfterTextChanged += TwitterTextFieldAfterTextChangeEvent;

            // Done on any of the four fields calls the save handler even while Save is disabled.
            // On that path, the email check in SaveButtonClickEvent is the only gate.
            EmailTextField.Done -= SaveButtonClickEvent;
            EmailTextField.Done += SaveButtonClickEvent;
            FacebookTextField.Done -= SaveButtonClickEvent;
            FacebookTextField.Done += SaveButtonClickEvent;
            InstagramTextField.Done -= SaveButtonClickEvent;
            InstagramTextField.Done += SaveButtonClickEvent;
            TwitterTextField.Done -= SaveButtonClickEvent;
            TwitterTextField.Done += SaveButtonClickEvent;

            SaveButton.Text = GetString(IsAuthentication ? Resource.String.email_login_save : Resource.String.email_personal_data_save);
            SaveButton.Click -= SaveButtonClickEvent;
            SaveButton.Click += SaveButtonClickEvent;


            // A missing profile is loaded first; otherwise the passed-in profile fills the fields
            // immediately.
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
