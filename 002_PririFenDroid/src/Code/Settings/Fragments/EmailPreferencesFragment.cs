/*
 * Shows and saves whether the user accepts email and SMS communications, each as a Yes/No radio
 * pair. The profile comes from the constructor or, when none is given, is fetched in the
 * background by LoadUserProfileAsync. ApplyUserProfile then sets the radios and only afterwards
 * subscribes the change handlers, which enable Save. Saving copies the radios back onto the same
 * profile object, sends it with UpdateCardInfo, and on success returns to the previous screen.
 */
using System;
using System.Threading.Tasks;
using Android.Views;
using Android.OS;
using Android.Widget;

namespace PririFen.Droid.Code.Settings.Fragments
{
	public class EmailPreferencesFragment : Fragment
	{
        private RadioGroup EmailRadioGroup => View.FindViewById<RadioGroup>(Resource.Id.email_preferences_check_group);

        private RadioGroup SmsRadioGroup => View.FindViewById<RadioGroup>(Resource.Id.sms_preferences_check_group);

        private RadioButton EmailYesRadioButton => View.FindViewById<RadioButton>(Resource.Id.email_yes_email);

        private RadioButton SmsYesRadioButton => View.FindViewById<RadioButton>(Resource.Id.sms_yes_sms);

        private RadioButton EmailNoRadioButton => View.FindViewById<RadioButton>(Resource.Id.email_no_email);

        private RadioButton SmsNoRadioButton => View.FindViewById<RadioButton>(Resource.Id.sms_no_sms);

        private Button SaveButton => View.FindViewById<Button>(Resource.Id.email_preferences_save);

		private RestaurantApp.LoyaltyClient UserProfile { get; set; }

		/// <summary>
		/// A profile passed here is reused as is, and OnViewCreated then skips the fetch. With the
		/// default null, the fragment loads the profile itself.
		/// </summary>
		public EmailPreferencesFragment(RestaurantApp.LoyaltyClient userProfile = null) : base()
		{
			UserProfile = userProfile;
		}

		private async void LoadUserProfileAsync()
		{
			RunOnUIThread(() => LoadingComponent.ToggleLoading(true));

			// GetCardInfo runs off the UI thread. Its result is applied back on the UI thread
			// because ApplyUserProfile touches views.
			await Task.Run(() => UserProfile = DroidManager.Instance.LoyaltyManager.GetCardInfo());

			RunOnUIThread(() =>
			{
				ApplyUserProfile();
				LoadingComponent.ToggleLoading(false);
			});
		}

		private void ApplyUserProfile()
		{
			if (UserProfile is null)
			{
				// Declared before assignment so the button callback can capture the dialog and
				// dismiss it. Without a profile there is nothing to edit, so the user is sent
				// back.
				AlertDialogError alertDialog = null;
				alertDialog = new AlertDialogError(Activity, GetString(Resource.String.unavailable), GetString(Resource.String.dialog_unable_to_load_message), null, (c, e) =>
				{
					alertDialog.Dismiss();
					RequestReturnNavigation();
				});
				alertDialog.Show();
				return;
			}

			// Yes is checked only when both the marketing and the privacy flag are true. For
			// example, marketing true with privacy false shows No.
			EmailYesRadioButton.Checked = UserProfile.ACEITA_EMAIL_MARKETING && UserProfile.ACEITA_EMAIL_PRIVACIDADE;
			SmsYesRadioButton.Checked = UserProfile.ACEITA_SMS_MARKETING && UserProfile.ACEITA_SMS_PRIVACIDADE;

			if (!EmailYesRadioButton.Checked)
            {
				EmailNoRadioButton.Checked = true;
            }

			if (!SmsYesRadioButton.Checked)
            {
				SmsNoRadioButton.Checked = true;
            }

			// The handlers are attached after the radios are set, so these programmatic checks do
			// not enable Save. Removing first keeps a single subscription if this method runs
			// again.
			EmailRadioGroup.CheckedChange -= EmailRadioGroupCheckedChangeEvent;
			EmailRadioGroup.CheckedChange += EmailRadioGroupCheckedChangeEvent;

			SmsRadioGroup.CheckedChange -= SmsRadioGroupCheckedChangeEvent;
			SmsRadioGroup.CheckedChange += SmsRadioGroupCheckedChangeEvent;
		}

		private async void SaveUserProfileAsync()
		{
			RunOnUIThread(() => LoadingComponent.ToggleLoading(true));

			// One Yes radio drives both flags of a channel. A profile loaded with marketing true
			// and privacy false therefore shows No and is saved with both flags false.
			UserProfile.ACEITA_EMAIL_MARKETING = EmailYesRadioButton.Checked;
			UserProfile.ACEITA_EMAIL_PRIVACIDADE = EmailYesRadioButton.Checked;

			UserProfile.ACEITA_SMS_MARKETING = SmsYesRadioButton.Checked;
			UserProfile.ACEITA_SMS_PRIVACIDADE = SmsYesRadioButton.Checked;

			// Set to true on every save, whatever the radios say.
			UserProfile.APLICAR_RGPD = true;

			bool isSuccess = false;
			await Task.Run(() => isSuccess = DroidManager.Instance.LoyaltyManager.UpdateCardInfo(UserProfile));

			RunOnUIThread(() =>
			{
				LoadingComponent.ToggleLoading(false);

				if (!isSuccess)
				{
					var errorDialog = new AlertDialogError(Activity, GetString(Resource.String.email), GetString(Resource.String.dialog_error_message));
					errorDialog.Show();
					return;
				}

				AlertDialogMessage alertDialog = null;
				// On success the dialog's button closes it and leaves the screen. The error dialog
				// above has no callback, so the user stays on the screen and can retry.
				alertDialog = new AlertDialogMessage(Activity, GetString(Resource.String.email_preferences_dialog_success_title), null, null, null, null, (c, e) =>
				{
					alertDialog.Dismiss();
					RequestReturnNavigation();
				});
				alertDialog.Show();
			});

		}

		/// <summary>
		/// Any change enables Save, even a change back to the loaded value; nothing disables it
		/// again.
		/// </summary>
		private void EmailRadioGroupCheckedChangeEvent(object sender, RadioGroup.CheckedChangeEventArgs e)
		{
			SaveButton.Enabled = true;
		}

		private void SmsRadioGroupCheckedChangeEvent(object sender, RadioGroup.CheckedChangeEventArgs e)
		{
			SaveButton.Enabled = true;
		}

		private void SaveButtonClickEvent(object sender, System.EventArgs e)
		{
			SaveUserProfileAsync();
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.EmailPreferencesFragmentLayout, container, false);
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			HookHeaderComponent(GetString(Resource.String.email_preferences), false, false);

			var subtitle = GetString(Resource.String.email_preferences_subtitle);
			if (!string.IsNullOrWhiteSpace(subtitle))
			{
				HeaderComponent.SetSubtitle(subtitle);
			}

			SaveButton.Click -= SaveButtonClickEvent;
			SaveButton.Click += SaveButtonClickEvent;

			if (UserProfile is null)
			{
				LoadUserProfileAsync();
				return;
			}
			ApplyUserProfile();
		}
	}
}
