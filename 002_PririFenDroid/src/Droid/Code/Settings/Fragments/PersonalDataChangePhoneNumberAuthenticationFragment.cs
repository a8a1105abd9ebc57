/*
 * Confirms a new phone number with a five-digit code typed into five one-character fields, then
 * changes the user name to that number. The expected code comes from the constructor and is
 * replaced whenever a resend returns a new one. Typing moves focus between the fields and enables
 * Validate once all five hold text. Validate compares the joined text with the expected code
 * before ChangeNumberAsync runs. An SMS retriever is started, and a static broadcast event
 * delivers messages whose parsed code fills the fields and triggers validation. A 45-second
 * countdown keeps Resend disabled; it starts on the first resume and after each successful resend.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Android.Content;
using Android.Gms.Auth.Api.Phone;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;

using Unified.Droid.Utils;

using A = AndroidX;

namespace PririFen.Droid.Code.Settings.Fragments
{
	
	public class PersonalDataChangePhoneNumberAuthenticationFragment : Fragment
	{
		#region Properties

		private TextView InstructionsTextView 				=> View.FindViewById<TextView>(Resource.Id.change_phone_number_authentication_instructions);

		private EditText ValidationCodeEditText1 			=> View.FindViewById<EditText>(Resource.Id.change_phone_number_authentication_field1);
		private EditText ValidationCodeEditText2 			=> View.FindViewById<EditText>(Resource.Id.change_phone_number_authentication_field2);
		private EditText ValidationCodeEditText3 			=> View.FindViewById<EditText>(Resource.Id.change_phone_number_authentication_field3);
		private EditText ValidationCodeEditText4 			=> View.FindViewById<EditText>(Resource.Id.change_phone_number_authentication_field4);
		private EditText ValidationCodeEditText5 			=> View.FindViewById<EditText>(Resource.Id.change_phone_number_authentication_field5);

		private TextView PasswordMessageTextView 			=> View.FindViewById<TextView>(Resource.Id.change_phone_number_authentication_password_message);

		private Button ValidateButton 						=> View.FindViewById<Button>(Resource.Id.change_phone_number_authentication_validate);
		private Button ResendButton 						=> View.FindViewById<Button>(Resource.Id.change_phone_number_authentication_resend);

		private string PhoneNumber 							{ get; set; }
		/// <summary>
		/// The code the user must type; it starts from the constructor and is overwritten by
		/// ResendValidationCodeAsync on success.
		/// </summary>
		private string ValidationCode 						{ get; set; }
		
		private bool FirstCountdown { get; set; }

		/// <summary>
		/// The getter concatenates the five fields, and a missing field adds nothing because null
		/// concatenates as empty. The setter ignores any value whose length is not exactly 5;
		/// "12345" puts "1" in field 1 through "5" in field 5.
		/// </summary>
		private string ValidationCodeText
		{
			get
			{
				return ValidationCodeEditText1?.Text + ValidationCodeEditText2?.Text + ValidationCodeEditText3?.Text + ValidationCodeEditText4?.Text + ValidationCodeEditText5?.Text;
			}

			set
			{
				if (value.Length != 5)
				{
					return;
				}

				ValidationCodeEditText1.Text = value.Substring(0, 1);
				ValidationCodeEditText2.Text = value.Substring(1, 1);
				ValidationCodeEditText3.Text = value.Substring(2, 1);
				ValidationCodeEditText4.Text = value.Substring(3, 1);
				ValidationCodeEditText5.Text = value.Substring(4, 1);
			}
		}

		private SmsRetrieverClient _SmsRetrieverClient 		{ get; set; }
		/// <summary>
		/// Created from Context on first access and reused afterwards.
		/// </summary>
		private SmsRetrieverClient SmsRetrieverClient
		{
			get
			{
				if (_SmsRetrieverClient == null)
				{
					_SmsRetrieverClient = SmsRetriever.GetClient(Context);
				}

				return _SmsRetrieverClient;
			}
		}

		/// <summary>
		/// Makes StartSmsReceiver start the retriever only once per fragment instance; the restart
		/// in SMSMessageReceivedEvent bypasses this flag.
		/// </summary>
		private bool SmsRetrieverStarted { get; set; }

		#endregion

		#region Constructor

		public PersonalDataChangePhoneNumberAuthenticationFragment(string phoneNumber, string validationCode)
		{
			PhoneNumber = phoneNumber;
			ValidationCode = validationCode;
		}

		#endregion

		#region Timer

		/// <summary>
		/// Disables Resend, then updates its text once per second with the remaining seconds and
		/// re-enables it when 45 seconds have passed. At 44,500 ms left, TimeSpan.Seconds is 44, so
		/// the label shows 45. If a tick throws (for instance, once the view is gone), the
		/// exception is logged and the timer is cancelled; an exception at finish is only logged.
		/// </summary>
		private void StartSMSCountdown()
		{
			ResendButton.Enabled = false;

			// Declared null first so the tick callback can cancel the timer it belongs to.
			Timer timer = null;
			timer = new Timer(TimeSpan.FromSeconds(45), TimeSpan.FromSeconds(1), remainingTime =>
			{
				try
				{
					ResendButton.Text = string.Format("{0} ({1})", GetString(Resource.String.wait_for_sms), remainingTime.Seconds + 1);
				}
				catch (Exception exception)
				{
					LogUtils.LogException(exception);
					timer.Cancel();
				}
			}, () =>
			{
				try
				{
					ResendButton.Text = GetString(Resource.String.resend_sms);
					ResendButton.Enabled = true;
				}
				catch (Exception exception)
				{
					LogUtils.LogException(exception);
				}
			});

			timer.Start();
		}

		#endregion

		#region Networking

		/// <summary>
		/// Starts the SMS receiver if needed, then requests a new code for PhoneNumber on a worker
		/// task, passing 5 to ReSendSecurityValidationCode. A blank result is treated as failure
		/// and shows an error dialog. Otherwise the result becomes the expected code and the Resend
		/// countdown restarts.
		/// </summary>
		private async void ResendValidationCodeAsync()
		{
			RunOnUIThread(() =>
			{
				LoadingComponent.ToggleLoading(true);
			});

			StartSmsReceiver();

			string result = null;

			await Task.Run(() =>
			{
				result = DroidManager.Instance.LoyaltyManager.ReSendSecurityValidationCode(PhoneNumber, 5);
			});

			RunOnUIThread(() =>
			{
				LoadingComponent.ToggleLoading(false);

				if (string.IsNullOrWhiteSpace(result))
				{
					new AlertDialogError(Activity,
					                     GetString(Resource.String.resend_sms),
					                     GetString(Resource.String.dialog_resend_sms_error_message)).Show();
				}
				else
				{
					ValidationCode = result;

					StartSMSCountdown();
				}
			});
		}

		/// <summary>
		/// Calls ChangeUserName with the new number on a worker task. On failure it clears the five
		/// fields and shows an error. On success the dialog's confirm callback pops two entries off
		/// the support back stack immediately, one after the other.
		/// </summary>
		private async void ChangeNumberAsync()
		{
			RunOnUIThread(() =>
			{
				LoadingComponent.ToggleLoading(true);
			});

			bool isSuccess = false;

			await Task.Run(() =>
			{
				isSuccess = DroidManager.Instance.ChangeUserName(PhoneNumber);
			});

			RunOnUIThread(() =>
			{
				LoadingComponent.ToggleLoading(false);

				if (!isSuccess)
				{
					ValidationCodeEditText1.Text = "";
					ValidationCodeEditText2.Text = "";
					ValidationCodeEditText3.Text = "";
					ValidationCodeEditText4.Text = "";
					ValidationCodeEditText5.Text = "";

					new AlertDialogError(Activity,
					                     GetString(Resource.String.settings_personal_data_change_phone_number),
					                     GetString(Resource.String.settings_personal_data_change_phone_number_authentication_dialog_error_change_number_message)).Show();
				}
				else
				{
					AlertDialogMessage alertDialog = null;
					alertDialog = new AlertDialogMessage(Activity, GetString(Resource.String.settings_personal_data_change_phone_number_authentication_dialog_success_change_number_title), GetString(Resource.String.settings_dialog_save_success_message), null, null, null, (c, e) =>
					{
						alertDialog.Dismiss();
						((A.Fragment.App.FragmentActivity)Activity).SupportFragmentManager.PopBackStackImmediate();
						((A.Fragment.App.FragmentActivity)Activity).SupportFragmentManager.PopBackStackImmediate();
					}, null);
					alertDialog.Show();
				}
			});
		}

		#endregion

		#region Utils

		private void StartSmsReceiver()
		{
			if (!SmsRetrieverStarted)
			{
				SmsRetrieverClient.StartSmsRetriever();
				SmsRetrieverStarted = true;
			}
		}

		#endregion

		#region User actions

		/// <summary>
		/// AfterCount below BeforeCount means a character was removed, so focus moves back one
		/// field. Otherwise it moves forward. Deleting in field 1 or typing in field 5 leaves focus
		/// where it is. After the focus change, Validate is enabled only while every field holds
		/// text.
		/// </summary>
		private void ValidationCodeEditTextTextChangedEvent(object sender, Android.Text.TextChangedEventArgs e)
		{
			var editText = sender as EditText;
			if (editText == null)
			{
				return;
			}

			// Are we removing a character?
			if (e.AfterCount < e.BeforeCount)
			{
				if (editText.Id == Resource.Id.change_phone_number_authentication_field5)
				{
					ValidationCodeEditText4.RequestFocus();
				}
				else if (editText.Id == Resource.Id.change_phone_number_authentication_field4)
				{
					ValidationCodeEditText3.RequestFocus();
				}
				else if (editText.Id == Resource.Id.change_phone_number_authentication_field3)
				{
					ValidationCodeEditText2.RequestFocus();
				}
				else if (editText.Id == Resource.Id.change_phone_number_authentication_field2)
				{
					ValidationCodeEditText1.RequestFocus();
				}
			}
			// We are writting a character
			else
			{
				if (editText.Id == Resource.Id.change_phone_number_authentication_field1)
				{
					ValidationCodeEditText1.ClearFocus();
					ValidationCodeEditText2.RequestFocus();
				}
				else if (editText.Id == Resource.Id.change_phone_number_authentication_field2)
				{
					ValidationCodeEditText2.ClearFocus();
					ValidationCodeEditText3.RequestFocus();
				}
				else if (editText.Id == Resource.Id.change_phone_number_authentication_field3)
				{
					ValidationCodeEditText3.ClearFocus();
					ValidationCodeEditText4.RequestFocus();
				}
				else if (editText.Id == Resource.Id.change_phone_number_authentication_field4)
				{
					ValidationCodeEditText4.ClearFocus();
					ValidationCodeEditText5.RequestFocus();
				}
			}

			bool isCompleted = (!string.IsNullOrEmpty(ValidationCodeEditText1.Text) && !string.IsNullOrEmpty(ValidationCodeEditText2.Text) && !string.IsNullOrEmpty(ValidationCodeEditText3.Text) && !string.IsNullOrEmpty(ValidationCodeEditText4.Text) && !string.IsNullOrEmpty(ValidationCodeEditText5.Text));
			if (isCompleted)
			{
				ValidateButton.Enabled = true;
			}
			else
			{
				ValidateButton.Enabled = false;
			}
		}

		/// <summary>
		/// A blank or mismatched code clears all five fields and shows a warning. Each clear fires
		/// the text-changed handler, which leaves Validate disabled. A matching code goes on to
		/// ChangeNumberAsync.
		/// </summary>
		private void ValidateButtonClickEvent(object sender, EventArgs e)
		{
			if (string.IsNullOrWhiteSpace(ValidationCodeText) || ValidationCodeText != ValidationCode)
			{
				ValidationCodeEditText1.Text = "";
				ValidationCodeEditText2.Text = "";
				ValidationCodeEditText3.Text = "";
				ValidationCodeEditText4.Text = "";
				ValidationCodeEditText5.Text = "";

				new AlertDialogMessage(Activity,
				                       GetString(Resource.String.settings_personal_data_change_phone_number_authentication_dialog_error_invalid_code_title),
				                       GetString(Resource.String.settings_personal_data_change_phone_number_authentication_dialog_error_invalid_code_message),
				                       DroidManager.Configuration.AppConfig.AlertConfig.WarningImageDrawable).Show();
			}
			else
			{
				ChangeNumberAsync();
			}
		}

		private void ResendButtonClickEvent(object sender, EventArgs e)
		{
			ResendValidationCodeAsync();
		}

		#endregion

		#region SMS broadcast events

		/// <summary>
		/// Status 15 restarts the retriever. Status 0 takes the text after the first colon, trims
		/// it and keeps five characters: "Code: 12345 ..." gives "12345". If that parses as an
		/// integer, it fills the fields and runs the same validation as the button. A message
		/// without a colon or shorter than five characters throws, and the exception is swallowed.
		/// </summary>
		private void SMSMessageReceivedEvent(object sender, SMSBroadcastReceiver.SMSMessage e)
		{
			try
			{
				if (e.StatusCode == 15)
				{
					SmsRetrieverClient.StartSmsRetriever();
				}
				else if (e.StatusCode == 0)
				{
					var code = e.Message.Split(":")[1].Trim().Substring(0, 5);

					int parsedCode;
					if (int.TryParse(code, out parsedCode))
					{
						// Auto validate
						ValidationCodeText = code;
						ValidateButtonClickEvent(this, EventArgs.Empty);
					}
				}
			}
			catch (Exception)
			{
				// ignored
			}
		}

		/// <summary>
		/// Adapts Android's CountDownTimer to delegates: the duration and interval are passed as
		/// whole milliseconds, and each tick hands the remaining time back as a TimeSpan.
		/// </summary>
		private class Timer : CountDownTimer
		{
			#region Public properties

			public Action<TimeSpan> TickAction;
			public Action FinishAction;

			#endregion

			#region Constructor

			public Timer(TimeSpan duration, TimeSpan interval, Action<TimeSpan> tickAction, Action finishAction) : base((long) duration.TotalMilliseconds, (long) interval.TotalMilliseconds)
			{
				TickAction = tickAction;
				FinishAction = finishAction;
			}

			#endregion

			public override void OnTick(long millisUntilFinished)
			{
				TickAction?.Invoke(TimeSpan.FromMilliseconds(millisUntilFinished));
			}

			public override void OnFinish()
			{
				FinishAction?.Invoke();
			}
		}

		#endregion

		#region Events

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.PersonalDataChangePhoneNumberAuthenticationFragmentLayout, container, false);
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			HookHeaderComponent(GetString(Resource.String.change_phone_number_authentication_title), false, false);

			string subtitleText = GetString(Resource.String.change_phone_number_authentication_subtitle);
			if (!string.IsNullOrWhiteSpace(subtitleText))
			{
				HeaderComponent.SetSubtitle(subtitleText);
			}

			// Removing each handler before adding it avoids a double subscription if the same
			// views are hooked again.
			ValidationCodeEditText1.TextChanged -= ValidationCodeEditTextTextChangedEvent;
			ValidationCodeEditText1.TextChanged += ValidationCodeEditTextTextChangedEvent;

			ValidationCodeEditText2.TextChanged -= ValidationCodeEditTextTextChangedEvent;
			ValidationCodeEditText2.TextChanged += ValidationCodeEditTextTextChangedEvent;

			ValidationCodeEditText3.TextChanged -= ValidationCodeEditTextTextChangedEvent;
			ValidationCodeEditText3.TextChanged += ValidationCodeEditTextTextChangedEvent;

			ValidationCodeEditText4.TextChanged -= ValidationCodeEditTextTextChangedEvent;
			ValidationCodeEditText4.TextChanged += ValidationCodeEditTextTextChangedEvent;

			ValidationCodeEditText5.TextChanged -= ValidationCodeEditTextTextChangedEvent;
			ValidationCodeEditText5.TextChanged += ValidationCodeEditTextTextChangedEvent;

			ValidateButton.Click -= ValidateButtonClickEvent;
			ValidateButton.Click += ValidateButtonClickEvent;

			ResendButton.Click -= ResendButtonClickEvent;
			ResendButton.Click += ResendButtonClickEvent;

			// The broadcast event is static, so this fragment must unsubscribe itself; OnStop does
			// that.
			SMSBroadcastReceiver.SMSMessageReceived -= SMSMessageReceivedEvent;
			SMSBroadcastReceiver.SMSMessageReceived += SMSMessageReceivedEvent;

			StartSmsReceiver();

			// Groups the phone number's characters in threes counted from the right, adding a
			// space before each full group and trimming the leading one. For example, "1234567"
			// becomes "1 234 567".
			var codeText = "";
			if (!string.IsNullOrWhiteSpace(PhoneNumber))
			{
				int count = 3;
				foreach (var character in PhoneNumber.Reverse())
				{
					codeText = character + codeText;

					count--;
					if (count <= 0)
					{
						count = 3;
						codeText = " " + codeText;
					}
				}
			}
			codeText = codeText.Trim();

			var tempIndex = -1;

			SpannableString spannableString = null;
			// The two branches format the same message resource differently. When the password
			// message view is visible, only the grouped number is inserted, coloured and
			// underlined. Otherwise a highlighted password message is inserted too: the number is
			// coloured and bold, and the password text is underlined. Each span starts at the
			// first occurrence of its text in the formatted message.
			if (PasswordMessageTextView.Visibility == ViewStates.Visible)
			{
				string message = string.Format(GetString(Resource.String.change_phone_number_authentication_validation_code_message), codeText);

				tempIndex = message.IndexOf(codeText);

				spannableString = new SpannableString(message);
				spannableString.SetSpan(new ForegroundColorSpan(DroidManager.Configuration.AppConfig.Color_1), tempIndex, tempIndex + codeText.Length, SpanTypes.ExclusiveExclusive);
				spannableString.SetSpan(new UnderlineSpan(), tempIndex, tempIndex + codeText.Length, SpanTypes.ExclusiveExclusive);

				InstructionsTextView.SetText(spannableString, TextView.BufferType.Spannable);
			}
			else
			{
				string passwordMessage = GetString(Resource.String.change_phone_number_authentication_validation_code_highlighted_message);
				string message = string.Format(GetString(Resource.String.change_phone_number_authentication_validation_code_message), codeText, passwordMessage);

				var passwordMessageStartIndex = message.IndexOf(passwordMessage);

				tempIndex = message.IndexOf(codeText);

				spannableString = new SpannableString(message);
				spannableString.SetSpan(new ForegroundColorSpan(DroidManager.Configuration.AppConfig.Color_1), tempIndex, tempIndex + codeText.Length, SpanTypes.ExclusiveExclusive);
				spannableString.SetSpan(Utils.GetTypefaceSpan(A.Core.Content.Resources.ResourcesCompat.GetFont(Activity, Resource.Font.font_bold)), tempIndex, tempIndex + codeText.Length, SpanTypes.ExclusiveExclusive);
				spannableString.SetSpan(new UnderlineSpan(), passwordMessageStartIndex, passwordMessageStartIndex + passwordMessage.Length, SpanTypes.ExclusiveExclusive);

				InstructionsTextView.SetText(spannableString, TextView.BufferType.Spannable);
			}
		}

		/// <summary>
		/// FirstCountdown makes the Resend countdown start only on the first resume of this
		/// instance, not on every return to the screen.
		/// </summary>
		public override void OnResume()
		{
			base.OnResume();

			if (!FirstCountdown)
			{
				FirstCountdown = true;
				StartSMSCountdown();
			}
		}

		public override void OnStop()
		{
			base.OnStop();

			SMSBroadcastReceiver.SMSMessageReceived -= SMSMessageReceivedEvent;
		}

		#endregion
	}
}
