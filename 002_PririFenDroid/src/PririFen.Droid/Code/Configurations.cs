/*
 * Holds the settings the app runs with: API credentials and loyalty identifiers that DroidManager
 * hands to the IxroVexManager constructor, a fallback cutlery product ID, and a tree of appearance
 * settings reached through AppConfig. DroidManager.SetConfiguration stores a single instance. It
 * has to be stored before DroidManager.Instance is first read, because manager creation
 * dereferences it without a null check. The dialog classes read AppConfig.AlertConfig and the two
 * main colors from that stored instance when they are built. Every class here is a bag of
 * auto-properties with no initializers or validation, so unset nested objects are null and
 * value-type properties keep their type defaults.
 */
using System;
using Android.Graphics;
using Android.Graphics.Drawables;
using Java.Util;

namespace PririFen.Droid.Code
{
    public class Configurations
    {
        /// <summary>
        /// Root of the appearance settings, with one nested object per page or widget. Any nested
        /// object that is never assigned stays null, so code that reads through it, as the dialogs
        /// do with AlertConfig, throws a NullReferenceException.
        /// </summary>
        public class AppConfiguration
        {
            /// <summary>
            /// Used as the color filter on the message dialog's image. When
            /// AlertConfig.SwapButtonStyles is on, it is also the positive button's text color in
            /// the message and radio dialogs.
            /// </summary>
            public Color Color_1 { get; set; }
            /// <summary>
            /// When AlertConfig.SwapButtonStyles is on, this becomes the negative button's text
            /// color in the message and radio dialogs, the counterpart of Color_1 on the positive
            /// button.
            /// </summary>
            public Color Color_2 { get; set; }

            public Color FontColor { get; set; }

            public Color ProgressColor { get; set; }
            public String StylesheetHref { get; set; }

            public FooterConfiguration FooterConfig { get; set; }
            public DividerConfiguration DividerConfig { get; set; }
            public InputConfiguration InputConfig { get; set; }
            /// <summary>
            /// The input, message and radio dialogs read SuccessImageDrawable from here whenever no
            /// image is passed, and the message and radio dialogs also read SwapButtonStyles, all
            /// without null checks.
            /// </summary>
            public AlertConfiguration AlertConfig { get; set; }

            public ResetPasswordPageConfiguration ResetPasswordPageConfig { get; set; }
            public ChallengesPageConfiguration ChallengesPageConfig { get; set; }
            public ChallengePageConfiguration ChallengePageConfig { get; set; }

            public JalreMexPageConfiguration JalreMexPageConfig { get; set; }
            public HistoryPageConfiguration HistoryPageConfig { get; set; }
            public VouchersPageConfiguration VouchersPageConfig { get; set; }
            public VoucherPageConfiguration VoucherPageConfig { get; set; }
            public NotificationsPageConfiguration NotificationsPageConfig { get; set; }
            public HighlightDetailsPageConfiguration HighlightDetailsPageConfig { get; set; }
        }

        public class FooterConfiguration
        {
            public Drawable ChallengesOffDrawable { get; set; }
            public Drawable ChallengesOnDrawable { get; set; }

            /// <summary>
            /// Controla a visualização das lojas
            /// </summary>
            public Boolean OrdersEnabled { get; set; }
            public Drawable OrderOffDrawable { get; set; }
            public Drawable OrderOnDrawable { get; set; }

            public Drawable HomeOffDrawable { get; set; }
            public Drawable HomeOnDrawable { get; set; }

            public Drawable NotificationsOffDrawable { get; set; }
            public Drawable NotificationsOnDrawable { get; set; }

            public Drawable NotificationsPendingOffDrawable { get; set; }
            public Drawable NotificationsPendingOnDrawable { get; set; }

            public Drawable SettingsOffDrawable { get; set; }
            public Drawable SettingsOnDrawable { get; set; }

            public Drawable SettingsPendingOffDrawable { get; set; }
            public Drawable SettingsPendingOnDrawable { get; set; }
        }

        public class DividerConfiguration
        {
            public Color Type1_Color { get; set; }
            public Color Type3_Color { get; set; }
        }

        public class InputConfiguration
        {
            public Color LabelTextColor { get; set; }
            public Typeface InputTextTypeface { get; set; }
            /// <summary>
            /// A resource ID rather than a Drawable, so an unset value is 0 rather than null; the
            /// same holds for FocusInputBackgroundResourceID.
            /// </summary>
            public Int32 InputBackgroundResourceID { get; set; }
            public Color FocusLabelTextColor { get; set; }
            public Int32 FocusInputBackgroundResourceID { get; set; }
            public Drawable InputMaskedDrawable { get; set; }
            public Drawable InputUnmaskedDrawable { get; set; }
        }

        public class AlertConfiguration
        {
            /// <summary>
            /// Default image for the input, message and radio dialogs when their imageDrawable
            /// argument is null; if this is also null, the dialog's ImageView is given null.
            /// </summary>
            public Drawable SuccessImageDrawable { get; set; }
            public Drawable WarningImageDrawable { get; set; }
            /// <summary>
            /// Takes effect only when a dialog gets a non-blank negative button text. The negative
            /// button then gets the type 1 selector with Color_2 text, and the positive button gets
            /// the type 2 selector with Color_1 text. With no negative text, both buttons keep
            /// their layout styles.
            /// </summary>
            public bool SwapButtonStyles { get; set; }
        }



        public class ResetPasswordPageConfiguration
        {
            public Typeface HighlightedTextTypeface { get; set; }
            public bool HighlightedTextUnderlined { get; set; }
            public bool RecoverWithEmailNewRecord { get; set; }
        }

        public class ChallengesPageConfiguration
        {
            public Color ChallengeCardNameTextColor { get; set; }
            /// <summary>
            /// Illustrates a right or left like arrow to open the challenge
            /// </summary>
            public Drawable ChallengeCardForwardImageDrawable { get; set; }

            /// <summary>
            /// A plain Color, unlike the nullable completed text colors below, so it cannot express
            /// "not configured"; leaving it unset yields the default Color value.
            /// </summary>
            public Color ChallengeCompletedColor { get; set; }
            /// <summary>
            /// Illustrates a check icon if the challenge is already completed
            /// </summary>
            public Drawable ChallengeCompletedCardForwardImageDrawable { get; set; }

            /// <summary>
            /// If configured, will change the color of the ProgressTextView
            /// </summary>
            public Color? ChallengeCompletedProgressTextColor { get; set; }
            /// <summary>
            /// If configured, will change the color of the PositionTextView
            /// </summary>
            public Color? ChallengeCompletedPositionTextColor { get; set; }
            /// <summary>
            /// Shows the "# People in Challenge" to replace the challenge targets if the challenge is already completed
            /// </summary>
            public bool ShowProgressOnChallengeCompleted { get; set; }
            /// <summary>
            /// Adds and a line strikethrough on the challenge offer value if the challenge is already completed
            /// </summary>
            public bool StrikethroughtOfferLabelTextOnChallengeCompleted { get; set; }

            public Color WallOfFameImageEnabledTintColor { get; set; }
            public Color WallOfFameImageDisabledTintColor { get; set; }
            public bool WallOfFameImageApplyBackground { get; set; }
        }

        public class ChallengePageConfiguration
        {
            public Drawable CardTargetCompletedBackgroundDrawable { get; set; }

            public Typeface TargetCheckboxTypeface { get; set; }
            public Color TargetCheckboxTextColor { get; set; }
            public Color TargetCheckboxCheckedTextColor { get; set; }
            public bool TargetCheckboxCheckedStrikethrough { get; set; }

            /// <summary>
            /// Nullable, so unlike the plain Color fields an unset value stays null and can be told
            /// apart from any real color.
            /// </summary>
            public Color? CompletedColor { get; set; }
            public Color? CompletedProgressColor { get; set; }
            public Boolean ApplyValueTextHighlight { get; set; }
            public bool StrikethroughOfferLabelTextOnCompleted { get; set; }

            public Drawable ChallengeCompletedInfoLayoutBackgroundDrawable { get; set; }
            public double InfoLayoutPadding { get; set; }

            public String InviteTokenURL { get; set; }
        }

        public class JalreMexPageConfiguration
        {
            public Color QRCodeColor { get; set; }
            public Int32 QRCodeMargin { get; set; }
            public String NoPointsChar { get; set; }
            public Boolean ShowNewsCarousel { get; set; }
            public String QRCodePerfix { get; set; }
            public bool ShowHighlightLayout { get; set; }
        }

        public class HistoryPageConfiguration
        {
            public Drawable ItemBackgroundDrawable { get; set; }
            public Drawable ItemDisabledBackgroundDrawable { get; set; }
            public double ItemElevation { get; set; }
            public Boolean ShowRatingOnUnratedItem { get; set; }
            public Boolean ApplyRatingStarTint { get; set; }
            public Int32 HeaderExternalAppTextSize { get; set; }
        }

        public class VouchersPageConfiguration
        {
            public Drawable ItemBackgroundDrawable { get; set; }
            public Drawable ItemDisabledBackgroundDrawable { get; set; }
            public double ItemElevation { get; set; }
            /// <summary>
            /// Changes the behavior to change the text view color. If true, applies text mute when the voucher is unavilable, otherwise will highlight the text.
            /// </summary>
            public bool ApplyDisabledTextStyle { get; set; }
        }

        public class VoucherPageConfiguration
        {
            /// <summary>
            /// Adds a 0.9 alpha if the voucher is different then EVALUABLE. Otherwise will be applyed a 35% opacity (configured on layout).
            /// </summary>
            public bool ApplyDisabledStyle { get; set; }
        }

        public class NotificationsPageConfiguration
        {
            public Drawable ItemBackgroundDrawable { get; set; }
            public Drawable ItemDisabledBackgroundDrawable { get; set; }
            public double ItemElevation { get; set; }
        }

        public class HighlightDetailsPageConfiguration
        {
            public bool SwapTitles { get; set; }
        }

        /// <summary>
        /// Read once, along with APISecret, APIUrl, LoyaltyUnit, LoyaltyCompany, LoyaltyAppToken
        /// and LogHttpErrors, when DroidManager first creates its IxroVexManager; changing them
        /// afterwards does not affect the cached manager.
        /// </summary>
        public String APIKey { get; set; }
        public String APISecret { get; set; }
        public String APIUrl { get; set; }
        public Int32 LoyaltyUnit { get; set; }
        public Int32? LoyaltyCompany { get; set; }
        public String LoyaltyAppToken { get; set; }
        /// <summary>
        /// Fallback for DroidManager.GetCutleryProduct, used only when the application
        /// configuration value with ID 30 is missing, blank, unparsable or not positive; if this is
        /// also null, -1 is passed to GetProduct.
        /// </summary>
        public Int64? CutleryProductID { get; set; }
        public Boolean LogHttpErrors { get; set; }
        public String AppHash { get; set; }
        public AppConfiguration AppConfig { get; set; }
    }
}
