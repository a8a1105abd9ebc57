/*
 * Collects a new password twice, shows a check or cross icon for each strength rule as the user
 * types, and submits the change along with the current password given at construction.
 * OnViewCreated wraps the two field views in TextFieldComponent objects and hooks the text-changed
 * and click handlers. Both handlers read those components, so they can only run after
 * OnViewCreated. The click handler checks for blanks, then the rules, then that both entries
 * match, before ChangePasswordAsync calls the loyalty manager on a worker task and reports the
 * outcome in a dialog.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;

using PririFen.Droid.Code.Components;

using A = AndroidX;

namespace PririFen.Droid.Code.Settings.Fragments
{
	
	public class PersonalDataChangePasswordNewFragment : Fragment
	{
		#region Properties

		/// <summary>
		/// Each of these properties looks up its view on every access, so it needs the fragment's
		/// inflated View and is not cached.
		/// </summary>
		private ImageView LenghtRuleImageView 				=> View.FindViewById<ImageView>(Resource.Id.change_password_new_length_rule);
		private ImageView UppercaseRuleImageView 			=> View.FindViewById<ImageView>(Resource.Id.change_password_new_uppercase_rule);
		private ImageView DigitRuleImageView 				=> View.FindViewById<ImageView>(Resource.Id.change_password_new_digit_rule);
		private Button ChangeButton 						=> View.FindViewById<Button>(Resource.Id.change_password_new_change);

		private View FirstPasswordView 						=> View.FindViewById<View>(Resource.Id.change_password_new_first);
		private View SecondPasswordView 					=> View.FindViewById<View>(Resource.Id.change_password_new_second);

		private TextFieldComponent FirstPasswordTextField 	{ get; set; }
		private TextFieldComponent SecondPasswordTextField 	{ get; set; }

		/// <summary>
		/// The password the user entered earlier, passed unchanged to ChangePassword next to the
		/// new one.
		/// </summary>
		private string CurrentPassword						{ get; set; }
		
		#endregion

		#region Constructor

		public PersonalDataChangePasswordNewFragment(string currentPassword)
		{
			CurrentPassword = currentPassword;
		}

		#endregion

		#region Networking

		/// <summary>
		/// Shows the loading indicator, runs the blocking ChangePassword call on a thread-pool
		/// task, then hides the indicator on the UI thread and shows an error dialog for any result
		/// other than Success. `result` starts as Failed and is replaced only by the worker's
		/// return value.
		/// </summary>
		private async void ChangePasswordAsync()
		{
			RunOnUIThread(() =>
			{
				LoadingComponent.ToggleLoading(true);
			});

			var result = RestaurantApp.Loyalty.ChangePasswordResult.Failed;

			await Task.Run(() =>
			{
				result = DroidManager.Instance.LoyaltyManager.ChangePassword(CurrentPassword, FirstPasswordTextField.Text);
			});

			RunOnUIThread(() =>
			{
				LoadingComponent.ToggleLoading(false);

				if (result != RestaurantApp.Loyalty.ChangePasswordResult.Success)
				{
					new AlertDialogError(Activity,
					                     GetString(Resource.String.settings_personal_data_change_password),
					                     GetString(Resource.String.settings_personal_data_change_password_new_password_dialog_error_change_message)).Show();
				}
				else
				{
					// The dialog variable is declared before it is assigned so the confirm
					// callback can dismiss its own dialog before navigating back with
					// RequestReturnNavigation(false).
					AlertDialogMessage alertDialog = null;
					alertDialog = new AlertDialogMessage(Activity, GetString(Resource.String.settings_personal_data_change_password_new_password_dialog_success_change_title), GetString(Resource.String.settings_dialog_save_success_message), null, null, null, (c, e) =>
					{
						alertDialog.Dismiss();
						RequestReturnNavigation(false);
					}, null);
                    alertDialog.Show();
				}
			});
		}

		#endregion

		#region User actions

		/// <summary>
		/// Runs on every edit of either field but checks only the first field's text against the
		/// rules. For example, "Abcdefg1" meets length 8, uppercase and digit, so all three icons
		/// show the check; "abcdefg1" fails the uppercase rule, so that icon shows the cross and
		/// the button stays disabled.
		/// </summary>
		private void PasswordTextFieldAfterTextChangedEvent(object sender, string e)
		{
			bool isLenghtRuleMatched = FirstPasswordTextField.Text.Length >= 8;
			bool isUppercaseRuleMatched = FirstPasswordTextField.Text.Any(c => char.IsUpper(c));
			bool isDigitRuleMatched = FirstPasswordTextField.Text.Any(c => char.IsDigit(c));

			int drawableResourceIdMatch = Resource.Drawable.check;
			int drawableResourceIdNonMatch = Resource.Drawable.password_cross;

			LenghtRuleImageView.SetImageResource(isLenghtRuleMatched ? drawableResourceIdMatch : drawableResourceIdNonMatch);
			UppercaseRuleImageView.SetImageResource(isUppercaseRuleMatched ? drawableResourceIdMatch : drawableResourceIdNonMatch);
			DigitRuleImageView.SetImageResource(isDigitRuleMatched ? drawableResourceIdMatch : drawableResourceIdNonMatch);

			// The second field only has to be non-blank here; whether it equals the first is left
			// to ChangeButtonClickEvent.
			ChangeButton.Enabled = isLenghtRuleMatched && isUppercaseRuleMatched && isDigitRuleMatched && !string.IsNullOrWhiteSpace(SecondPasswordTextField.Text);
		}

		/// <summary>
		/// Repeats the checks in a fixed order: both fields non-blank, then the three rules on the
		/// first field, then equality of the two. Each failure shows its own error dialog and
		/// returns before any network call.
		/// </summary>
		private void ChangeButtonClickEvent(object sender, EventArgs e)
		{
			if (string.IsNullOrWhiteSpace(FirstPasswordTextField.Text) || string.IsNullOrWhiteSpace(SecondPasswordTextField.Text))
			{
				new AlertDialogError(Activity,
				                     GetString(Resource.String.settings_personal_data_change_password),
				                     GetString(Resource.String.settings_personal_data_change_password_new_password_dialog_error_empty_fields_message)).Show();
				return;
			}

			bool isLenghtRuleMatched = FirstPasswordTextField.Text.Length >= 8;
			bool isUppercaseRuleMatched = FirstPasswordTextField.Text.Any(c => char.IsUpper(c));
			bool isDigitRuleMatched = FirstPasswordTextField.Text.Any(c => char.IsDigit(c));

			if (!isLenghtRuleMatched || !isUppercaseRuleMatched || !isDigitRuleMatched)
			{
				new AlertDialogError(Activity,
				                     GetString(Resource.String.settings_personal_data_change_password),
				                     GetString(Resource.String.settings_personal_data_change_password_new_password_dialog_error_rules_message)).Show();
				return;
			}

			if (FirstPasswordTextField.Text != SecondPasswordTextField.Text)
			{
				new AlertDialogError(Activity,
				                     GetString(Resource.String.settings_personal_data_change_password),
				                     GetString(Resource.String.settings_personal_data_change_password_new_password_dialog_error_different_passwords_message)).Show();
				return;
			}

			ChangePasswordAsync();
		}

		#endregion

		#region Events

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.PersonalDataChangePasswordNewFragmentLayout, container, false);
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			HookHeaderComponent(GetString(Resource.String.settings_personal_data_change_password), false, false);

			string subtitleText = GetString(Resource.String.change_password_new_subtitle);
			if (!string.IsNullOrWhiteSpace(subtitleText))
			{
				HeaderComponent.SetSubtitle(subtitleText);
			}

			{
				// A new component is built over the layout's view each time the view is created,
				// and it is given a password input type and label.
				FirstPasswordTextField = new TextFieldComponent(FirstPasswordView, false, false);
				FirstPasswordTextField.TextLabel = GetString(Resource.String.settings_personal_data_change_password_new_password);
				FirstPasswordTextField.InputType = InputTypes.TextVariationPassword;

				FirstPasswordTextField.AfterTextChanged -= PasswordTextFieldAfterTextChangedEvent;
				FirstPasswordTextField.AfterTextChanged += PasswordTextFieldAfterTextChangedEvent;
			}

			{
				SecondPasswordTextField = new TextFieldComponent(SecondPasswordView, false, false);
				SecondPasswordTextField.TextLabel = GetString(Resource.String.settings_personal_data_change_password_new_password_confirm);
				SecondPasswordTextField.InputType = InputTypes.TextVariationPassword;

				SecondPasswordTextField.AfterTextChanged -= PasswordTextFieldAfterTextChangedEvent;
				SecondPasswordTextField.AfterTextChanged += PasswordTextFieldAfterTextChangedEvent;
			}

			// Removing the handler before adding it keeps a single subscription if this runs again
			// on the same button.
			ChangeButton.Click -= ChangeButtonClickEvent;
			ChangeButton.Click += ChangeButtonClickEvent;
		}

		#endregion
	}
}
