/*
 * Lets the user turn MB Way payment and QR code redemption on or off, and remove saved cards.
 * OnStart wires the handlers and calls LoadDataAsync, which fetches the payment flags and the user
 * profile together off the UI thread. ApplyData then fills the checkboxes and the phone text. The
 * loaded flags stay in CardPaymentInfo as the baseline that CheckBoxCheckedChangeEvent compares
 * against to enable Save. Saving sends a new object holding both checkbox states.
 */
using System;
using System.Threading.Tasks;
using Android.Views;
using Android.OS;
using Android.Widget;
using Android.Runtime;
using Android.Text.Method;

namespace PririFen.Droid.Code.Settings.Fragments
{
	public class PaymentMethodsFragment : Fragment
	{
		private LinearLayout CurrentPhoneLayout => View.FindViewById<LinearLayout>(Resource.Id.payment_methods_current_phone_layout);

		private TextView CurrentPhoneTextView => View.FindViewById<TextView>(Resource.Id.payment_methods_current_phone);

		private TextView MBWayMessageTextView => View.FindViewById<TextView>(Resource.Id.payment_methods_mbway_message);

		private CheckBox UseMBWayCheckBox => View.FindViewById<CheckBox>(Resource.Id.payments_use_mbway);

		private TextView QRCodeRedeemMessageTextView => View.FindViewById<TextView>(Resource.Id.payment_methods_redeem_message);

		private CheckBox QRCodeRedeemCheckBox => View.FindViewById<CheckBox>(Resource.Id.payment_methods_qrcode_redeem);

		private Button RemoveCardsButton => View.FindViewById<Button>(Resource.Id.payments_remove_cards);

		private Button SaveButton => View.FindViewById<Button>(Resource.Id.payments_save);

		private RestaurantApp.CardPaymentInformation CardPaymentInfo { get; set; }

		private RestaurantApp.LoyaltyClient UserProfile { get; set; }

		private async void LoadDataAsync()
		{
			RunOnUIThread(() => LoadingComponent.ToggleLoading(true));

			// Both calls share one background task. If either returns null, ApplyData shows the
			// error and returns.
			await Task.Run(() =>
            {
				CardPaymentInfo = DroidManager.Instance.LoyaltyManager.GetCardPayInformation();
				UserProfile = DroidManager.Instance.LoyaltyManager.GetCardInfo();
			});
			
			RunOnUIThread(() =>
			{
				ApplyData();
				LoadingComponent.ToggleLoading(false);
			});
		}

		private void ApplyData()
		{
			if (CardPaymentInfo is null || UserProfile is null)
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

			// The profile's Telemovel is formatted by GroupPhoneNumber for display.
			var phone = UserProfile.Telemovel.GroupPhoneNumber();

			// A null flag reads as false. Setting Checked here fires the change handler, but the
			// boxes now match CardPaymentInfo, so Save stays disabled.
			UseMBWayCheckBox.Checked = CardPaymentInfo.mbway.GetValueOrDefault();
			QRCodeRedeemCheckBox.Checked = CardPaymentInfo.qrcoderansom.GetValueOrDefault();

			// When the phone row is visible, the number goes there. Otherwise it is formatted into
			// the checkbox label string.
			if (CurrentPhoneLayout.Visibility == ViewStates.Visible)
            {
				CurrentPhoneTextView.Text = phone;
				UseMBWayCheckBox.Text = GetString(Resource.String.payment_methods_mbway_checkbox_label);
			}
			else
            {
				Utils.SetSpannableStringFromText(UseMBWayCheckBox, string.Format(GetString(Resource.String.payment_methods_mbway_checkbox_label), phone));
			}
		
		}

		private async void SubmitChangesAsync(bool useMBWay, bool qrCodeRedeem)
		{
			RunOnUIThread(() => LoadingComponent.ToggleLoading(true));

			bool isSuccess = false;
			await Task.Run(() => 
			{
				// A fresh object carries only the two flags; CardPaymentInfo itself is not
				// updated.
				RestaurantApp.CardPaymentInformation info = new RestaurantApp.CardPaymentInformation
				{
					mbway = useMBWay,
					qrcoderansom = qrCodeRedeem
				};

				isSuccess = DroidManager.Instance.LoyaltyManager.SetCardPayInformation(info);
			});

			RunOnUIThread(() =>
			{
				LoadingComponent.ToggleLoading(false);

				if (!isSuccess)
				{
					var errorDialog = new AlertDialogError(Activity, GetString(Resource.String.payment_methods), GetString(Resource.String.payment_methods_dialog_error_message));
					errorDialog.Show();
					return;
				}

				AlertDialogMessage alertDialog = null;
				alertDialog = new AlertDialogMessage(Activity, GetString(Resource.String.payment_methods_dialog_success_title), GetString(Resource.String.settings_dialog_save_success_message), null, null, null, (c, e) =>
				{
					alertDialog.Dismiss();
					RequestReturnNavigation();
				});
				alertDialog.Show();
			});
		}

		private async void RemoveCreditCardTokensAsync()
		{
			RunOnUIThread(() => LoadingComponent.ToggleLoading(true));

			// Card deletion reports no result; only the loading indicator is toggled around it.
			await Task.Run(() => DroidManager.Instance.DeleteAllCards());

			RunOnUIThread(() => LoadingComponent.ToggleLoading(false));
		}

		private void RemoveCardsButtonClickEvent(object sender, System.EventArgs e)
		{
			AlertDialogMessage alertDialog = null;
			// Only Confirm triggers deletion, after dismissing the dialog; Cancel has no handler.
			alertDialog = new AlertDialogMessage(Activity, GetString(Resource.String.warning), GetString(Resource.String.payment_methods_dialog_remove_cards_message), DroidManager.Configuration.AppConfig.AlertConfig.WarningImageDrawable, null, GetString(Resource.String.confirm), (c, q) =>
			{
				alertDialog.Dismiss();
				RemoveCreditCardTokensAsync();
			}, GetString(Resource.String.cancel), null);
			alertDialog.Show();
		}

		private void SaveButtonClickEvent(object sender, System.EventArgs e)
		{
			var useMBWay = UseMBWayCheckBox.Checked;
			var qrCodeRedeem = QRCodeRedeemCheckBox.Checked;

			SubmitChangesAsync(useMBWay, qrCodeRedeem);
		}

		private void CheckBoxCheckedChangeEvent(object sender, CompoundButton.CheckedChangeEventArgs e)
		{
			// Changes made before the data has loaded are ignored.
			if (CardPaymentInfo is null)
            {
				return;
            }
			// Save is enabled only while a box differs from its loaded value. For example, with
			// mbway false and qrcoderansom true loaded, ticking MB Way enables Save and unticking
			// it disables Save again.
			SaveButton.Enabled = (CardPaymentInfo.mbway.GetValueOrDefault() != UseMBWayCheckBox.Checked || CardPaymentInfo.qrcoderansom.GetValueOrDefault() != QRCodeRedeemCheckBox.Checked);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.PaymentMethodsFragmentLayout, container, false);
		}

		/// <summary>
		/// Runs on every start, so the data is reloaded each time the fragment comes back into
		/// view. The remove-then-add pairs keep one subscription per handler across repeated
		/// starts.
		/// </summary>
		public override void OnStart()
		{
			base.OnStart();

			HookHeaderComponent(GetString(Resource.String.payment_methods), false, false);

			var subtitle = GetString(Resource.String.payment_methods_subtitle);
			if (!string.IsNullOrWhiteSpace(subtitle))
			{
				HeaderComponent.SetSubtitle(subtitle);
			}

			Utils.SetSpannableStringFromText(MBWayMessageTextView, GetString(Resource.String.payment_methods_mbway_message));
			Utils.SetSpannableStringFromText(QRCodeRedeemMessageTextView, GetString(Resource.String.payment_methods_redeem_message));

			UseMBWayCheckBox.CheckedChange -= CheckBoxCheckedChangeEvent;
			UseMBWayCheckBox.CheckedChange += CheckBoxCheckedChangeEvent;
			QRCodeRedeemCheckBox.CheckedChange -= CheckBoxCheckedChangeEvent;
			QRCodeRedeemCheckBox.CheckedChange += CheckBoxCheckedChangeEvent;
			RemoveCardsButton.Click -= RemoveCardsButtonClickEvent;
			RemoveCardsButton.Click += RemoveCardsButtonClickEvent;
			SaveButton.Click -= SaveButtonClickEvent;
			SaveButton.Click += SaveButtonClickEvent;

			LoadDataAsync();
		}
	}
}
