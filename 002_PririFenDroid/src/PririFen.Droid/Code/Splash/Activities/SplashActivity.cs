/*
 * Starts the app. It sets up the screen helpers and the shared manager's context and log path,
 * then builds the whole configuration from resources and passes it to the manager. Next it records
 * any push notification that launched the activity, and only then begins StartAsync. StartAsync
 * checks the login state off the UI thread. It opens the login screen with the back stack cleared,
 * or fetches the featured highlight and starts the main app. The notification is stored before
 * navigation so it is already pending when the main app starts.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Graphics;
using Android.OS;
using AndroidX.Core.Content;
using AndroidX.Core.Content.Resources;
using Firebase.Messaging;
using PririFen.Droid.Code.Authentication.Fragments;
using PririFen.Droid.Code.Highlights.Fragments;
using PririFen.Droid.Code.Settings.Fragments;
using Unified.Droid.Utils;

namespace PririFen.Droid.Code.Splash.Activities
{
	/// <summary>
	/// The launcher: reads the app's settings, builds the API manager and opens the login screen or the main app.
	/// A tapped notification opens it too (extra NotificationObject.UniversalKey, or the message data as extras).
	/// </summary>
	[Activity(MainLauncher = true)]
	public class SplashActivity : PririFen.Droid.Code.Activity
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			SetContentView(Resource.Layout.ActivityLayout);

			ScreenUtils.InitializeScreenUtils(Resources.DisplayMetrics);

			// The context and log path are set before SetConfiguration, so the manager has both
			// when it is configured.
			DroidManager.Context = this;
			DroidManager.LogPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

			// The loyalty address is set before the configuration is applied.
			RestaurantApp.Loyalty.url = GetString(Resource.String.settings_loyalty_api_url);
			DroidManager.SetConfiguration(BuildConfiguration());

			LegalFragment.TermsAndConditionsVersion = RestaurantApp.Manager.TermsAndConditionsVersionCurrent;

			// Must run before StartAsync so the pending notification exists before any navigation
			// happens.
			ReadPendingNotification();

			StartAsync();
		}

		private async void StartAsync()
		{
			bool userLogged = false;

			// Reading the login state and the CMS call run on a worker thread, keeping them off
			// the UI thread.
			await Task.Run(() =>
			{
				userLogged = DroidManager.Instance.UserLogged;

				// The start-up highlight: the news item marked as featured, shown before the home screen
				if (userLogged)
				{
					// Only runs for a logged-in user. A missing loyalty manager or CMS list leaves
					// Highlight null, and so does a list with no item whose Destaque is true.
					HighlightFragment.Highlight = DroidManager.Instance.LoyaltyManager?.GetCMS(1)?.FirstOrDefault(query => query.Destaque == true);
				}
			});

			RunOnUiThread(() =>
			{
				if (!userLogged)
				{
					// clearStack removes this splash screen from the back stack, so pressing back
					// on the login screen does not return here.
					RequestNavigationTo(new AuthenticationLoginPhoneNumberFragment(), transitionAnimation: TransitionAnimation.None, clearStack: true);
					return;
				}

				StartMainApp();
			});
		}

		/// <summary>
		/// Keeps the push notification this activity was opened from, for StartMainApp to open its target.
		/// </summary>
		private void ReadPendingNotification()
		{
			// With no extras there is no notification, and any earlier PendingNotification is left
			// unchanged.
			var extras = Intent?.Extras;
			if (extras == null)
			{
				return;
			}

			var data = new Dictionary<string, string>();
			// The extra holds a RemoteMessage in one case. In the other, the message data arrive
			// as plain string extras.
			var remoteMessage = extras.Get(NotificationObject.UniversalKey) as RemoteMessage;

			if (remoteMessage != null)
			{
				if (remoteMessage.Data != null)
				{
					// The message data are copied first, so their title and message keys win over
					// the notification fields.
					data = new Dictionary<string, string>(remoteMessage.Data);
				}

				// TryAdd leaves a key that is already present, so the notification's title and
				// body only fill gaps. A null value is still added when the notification or its
				// title is missing.
				data.TryAdd("title", remoteMessage.GetNotification()?.Title);
				data.TryAdd("message", remoteMessage.GetNotification()?.Body);
			}
			else
			{
				// A key that is absent from the extras is stored as null.
				foreach (var key in new[] { "title", "message", "DESAFIO" })
				{
					data[key] = extras.GetString(key);
				}
			}

			var notification = new NotificationObject(data);
			// Stored only when the built object has a title or a body. Otherwise
			// PendingNotification is left as it was.
			if (notification.NotificationTitle != null || notification.NotificationBody != null)
			{
				NotificationObject.PendingNotification = notification;
			}
		}

		private Color ResourceColor(int id)
		{
			// ContextCompat.GetColor returns the colour as a packed ARGB int, which is wrapped
			// here as a Color.
			return new Color(ContextCompat.GetColor(this, id));
		}

		/// <summary>
		/// The app's configuration, from its resources (Resources/values/settings.xml, colours, drawables, fonts).
		/// </summary>
		private Configurations BuildConfiguration()
		{
			// Each font is loaded once and shared by every section that uses it.
			var boldFont = ResourcesCompat.GetFont(this, Resource.Font.font_bold);
			var lightFont = ResourcesCompat.GetFont(this, Resource.Font.font_light);

			// The numeric and boolean settings go through int.Parse, long.Parse and bool.Parse. A
			// resource string that isn't a plain number, or "true" or "false" (any letter case),
			// throws, and OnCreate fails before navigation.
			return new Configurations
			{
				APIUrl = GetString(Resource.String.settings_api_url),
				APIKey = GetString(Resource.String.settings_api_key),
				APISecret = GetString(Resource.String.settings_api_secret),
				LoyaltyUnit = int.Parse(GetString(Resource.String.settings_loyalty_unit)),
				LoyaltyCompany = int.Parse(GetString(Resource.String.settings_loyalty_company)),
				LoyaltyAppToken = GetString(Resource.String.settings_loyalty_app_token),
				CutleryProductID = long.Parse(GetString(Resource.String.settings_cutlery_product_id)),
				LogHttpErrors = bool.Parse(GetString(Resource.String.settings_log_http_errors)),
				AppHash = GetString(Resource.String.settings_app_hash),
				AppConfig = new Configurations.AppConfiguration
				{
					Color_1 = ResourceColor(Resource.Color.Purple),
					Color_2 = ResourceColor(Resource.Color.Yellow),
					FontColor = ResourceColor(Resource.Color.Purple),
					ProgressColor = ResourceColor(Resource.Color.Yellow),
					StylesheetHref = GetString(Resource.String.settings_stylesheet_href),
					// No tab drawables: the footer tints the icons of its own layout
					FooterConfig = new Configurations.FooterConfiguration
					{
						OrdersEnabled = bool.Parse(GetString(Resource.String.settings_orders_enabled)),
					},
					DividerConfig = new Configurations.DividerConfiguration
					{
						Type1_Color = ResourceColor(Resource.Color.LightGray),
						Type3_Color = ResourceColor(Resource.Color.LightPurple),
					},
					InputConfig = new Configurations.InputConfiguration
					{
						LabelTextColor = ResourceColor(Resource.Color.Gray),
						InputTextTypeface = lightFont,
						InputBackgroundResourceID = Resource.Drawable.rectangle_rounded_light_gray,
						FocusLabelTextColor = ResourceColor(Resource.Color.Purple),
						FocusInputBackgroundResourceID = Resource.Drawable.rectangle_rounded_white,
						InputMaskedDrawable = GetDrawable(Resource.Drawable.input_masked),
						InputUnmaskedDrawable = GetDrawable(Resource.Drawable.input_unmasked),
					},
					AlertConfig = new Configurations.AlertConfiguration
					{
						SuccessImageDrawable = GetDrawable(Resource.Drawable.check_circle),
						WarningImageDrawable = GetDrawable(Resource.Drawable.alert_warning),
						SwapButtonStyles = false,
					},
					ResetPasswordPageConfig = new Configurations.ResetPasswordPageConfiguration
					{
						HighlightedTextTypeface = boldFont,
						HighlightedTextUnderlined = true,
					},
					ChallengesPageConfig = new Configurations.ChallengesPageConfiguration
					{
						ChallengeCardNameTextColor = ResourceColor(Resource.Color.Purple),
						ChallengeCardForwardImageDrawable = GetDrawable(Resource.Drawable.chevron_forward),
						ChallengeCompletedColor = ResourceColor(Resource.Color.Yellow),
						ChallengeCompletedCardForwardImageDrawable = GetDrawable(Resource.Drawable.check_circle),
						ChallengeCompletedProgressTextColor = ResourceColor(Resource.Color.Purple),
						ChallengeCompletedPositionTextColor = ResourceColor(Resource.Color.Purple),
						ShowProgressOnChallengeCompleted = true,
						StrikethroughtOfferLabelTextOnChallengeCompleted = true,
						WallOfFameImageEnabledTintColor = ResourceColor(Resource.Color.Yellow),
						WallOfFameImageDisabledTintColor = ResourceColor(Resource.Color.DisableImageGray),
						WallOfFameImageApplyBackground = true,
					},
					ChallengePageConfig = new Configurations.ChallengePageConfiguration
					{
						CardTargetCompletedBackgroundDrawable = GetDrawable(Resource.Drawable.challenge_completed_card_background),
						TargetCheckboxTypeface = lightFont,
						TargetCheckboxTextColor = ResourceColor(Resource.Color.Purple),
						TargetCheckboxCheckedTextColor = ResourceColor(Resource.Color.Gray),
						TargetCheckboxCheckedStrikethrough = true,
						CompletedColor = ResourceColor(Resource.Color.Yellow),
						CompletedProgressColor = ResourceColor(Resource.Color.Yellow),
						ApplyValueTextHighlight = true,
						StrikethroughOfferLabelTextOnCompleted = true,
						ChallengeCompletedInfoLayoutBackgroundDrawable = GetDrawable(Resource.Drawable.challenge_completed_card_background),
						InfoLayoutPadding = 15,
						InviteTokenURL = GetString(Resource.String.settings_invite_token_url),
					},
					JalreMexPageConfig = new Configurations.JalreMexPageConfiguration
					{
						QRCodeColor = ResourceColor(Resource.Color.Purple),
						QRCodeMargin = 0,
						NoPointsChar = "-",
						ShowNewsCarousel = true,
						QRCodePerfix = GetString(Resource.String.settings_qrcode_prefix),
						ShowHighlightLayout = true,
					},
					HistoryPageConfig = new Configurations.HistoryPageConfiguration
					{
						ItemBackgroundDrawable = GetDrawable(Resource.Drawable.rectangle_rounded_white),
						ItemDisabledBackgroundDrawable = GetDrawable(Resource.Drawable.rectangle_rounded_light_gray),
						ItemElevation = 5,
						ShowRatingOnUnratedItem = true,
						ApplyRatingStarTint = true,
						HeaderExternalAppTextSize = 12,
					},
					VouchersPageConfig = new Configurations.VouchersPageConfiguration
					{
						ItemBackgroundDrawable = GetDrawable(Resource.Drawable.rectangle_rounded_white),
						ItemDisabledBackgroundDrawable = GetDrawable(Resource.Drawable.rectangle_rounded_light_gray),
						ItemElevation = 5,
						ApplyDisabledTextStyle = true,
					},
					VoucherPageConfig = new Configurations.VoucherPageConfiguration
					{
						ApplyDisabledStyle = true,
					},
					NotificationsPageConfig = new Configurations.NotificationsPageConfiguration
					{
						ItemBackgroundDrawable = GetDrawable(Resource.Drawable.rectangle_rounded_white),
						ItemDisabledBackgroundDrawable = GetDrawable(Resource.Drawable.rectangle_rounded_light_gray),
						ItemElevation = 5,
					},
					HighlightDetailsPageConfig = new Configurations.HighlightDetailsPageConfiguration
					{
						SwapTitles = false,
					},
				},
			};
		}
	}
}
