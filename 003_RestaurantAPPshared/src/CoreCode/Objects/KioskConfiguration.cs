/*
 * Holds a kiosk's look and behaviour: colours, images, menu grid layout, timeouts, code lengths,
 * analytics flags, payment method IDs and optional extra buttons. Texts per language live in
 * Translations. CurrentTranslation picks the entry whose LanguageID equals
 * CurrentTranslationLanguageID, and the read-only message properties forward to it. Changing
 * CurrentTranslationLanguageID therefore switches all those texts at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RestaurantApp.Model
{
    public class KioskConfiguration
    {
        /// <summary>
        /// Flag values combine bitwise; for example, Navigation | Cart is 10. Disabled (0) sets no
        /// bits, and the value 1 has no name here.
        /// </summary>
        [Flags]
        public enum AnalyticsLogLevels
        {
            Disabled = 0,
            Navigation = 2,
            Actions = 4,
            Cart = 8,
        }

        public long KioskConfigurationID { get; set; }
        public long CompanyID { get; set; }
        public string KioskConfigurationName { get; set; }
        public string AppColor { get; set; }
        public string AppColorDark { get; set; }
        public string AppColorLight { get; set; }
        public string AppColorLighter { get; set; }
        public string AppSplash { get; set; }
        public string IconStart { get; set; }
        public bool AllowLanguageSelection { get; set; }
        public bool FriendlyMessages { get; set; }
        public int ForceOrderType { get; set; }
        public string OrderHereIcon { get; set; }
        public string OrderTakeAwayIcon { get; set; }
        public string AppLogo { get; set; }
        public string AppBanner { get; set; }
        public string MenuBackgroundImage { get; set; }
        public string LogoColor { get; set; }
        public string MenuPrimaryColor { get; set; }
        public string MenuSecondaryColor { get; set; }
        public string MenuProductNameColor { get; set; }
        public string MenuProductPriceColor { get; set; }
        public string HelpUrl { get; set; }
        public bool ShowSearchBox { get; set; }
        public int MenuGridRows { get; set; }
        public int MenuGridColumns { get; set; }
        public bool FastMenus { get; set; }
        public bool CanEditMenus { get; set; }
        public bool ShouldMenuProductsBeDisplayedInGrid { get; set; }
        public bool ShowPricesBelowName { get; set; }
        public bool FrameProductFamilies { get; set; }
        public bool? SkipTaxNumber { get; set; }
        public TimeSpan ShortTimeout { get; set; }
        public TimeSpan MediumTimeout { get; set; }
        public TimeSpan LongTimeout { get; set; }
        public TimeSpan MessageTimeout { get; set; }
        public bool UseMultibancoLogoVariant { get; set; }
        public bool CanUseCardTaxNumber { get; set; }
        public int LoyaltyCardCodeLength { get; set; }
        public int LoyaltyCardCodeVirtualLength { get; set; }
        public int VoucherCodeLength { get; set; }
        /// <summary>
        /// Matched against KioskTranslation.LanguageID, which is also a long.
        /// </summary>
        public long CurrentTranslationLanguageID { get; set; }
        public KioskTranslation CurrentTranslation
        {
            get
            {
                // If Translations is null or has no match, a fresh empty KioskTranslation is
                // returned, so the forwarding getters yield null instead of throwing. Each call
                // rescans the list and may allocate a new object.
                return Translations?.FirstOrDefault(query => query.LanguageID == this.CurrentTranslationLanguageID) ?? new KioskTranslation();
            }
        }

        // Clone from Current Translation
        public string ValueMessage { get { return CurrentTranslation.ValueMessage; } }
        /// <summary>
        /// Every one of these getters reruns the CurrentTranslation lookup, so they always reflect
        /// the current CurrentTranslationLanguageID rather than a stored copy.
        /// </summary>
        public string VoucherMessage { get { return CurrentTranslation.VoucherMessage; } }
        public string PrizeMessage { get { return CurrentTranslation.PrizeMessage; } }
        public string LoyaltyCustomText { get { return CurrentTranslation.LoyaltyCustomText; } }
        public string LoyaltyCustomLabel { get { return CurrentTranslation.LoyaltyCustomLabel; } }
        public string PayHereMessage { get { return CurrentTranslation.PayHereMessage; } }
        public string PayCounterMessage { get { return CurrentTranslation.PayCounterMessage; } }
        public string PaymentPageTitle { get { return CurrentTranslation.PaymentPageTitle; } }
        public string PaymentSuccessfulCustomText { get { return CurrentTranslation.PaymentSuccessfulCustomText; } }
        public string ExtraButtonOneText { get { return CurrentTranslation.ExtraButtonOneText; } }
        public string ExtraButtonTwoText { get { return CurrentTranslation.ExtraButtonTwoText; } }

        public IEnumerable<int> Languages { get; set; }
        /// <summary>
        /// May hold several flags at once, so test single levels with a bitwise AND or HasFlag
        /// rather than with equality.
        /// </summary>
        public AnalyticsLogLevels AnalyticsLogLevel { get; set; }
        public string mParticleURL { get; set; }
        public string mParticleAPIKey { get; set; }
        public string mParticleAPISecret { get; set; }
        public string PriceLocale { get; set; }

        public IEnumerable<KioskTranslation> Translations { get; set; }
        public IEnumerable<long> PaymentMethods { get; set; }
        public bool LoyaltyQRCode { get; set; }
        public bool AskForOrderTracking { get; set; }
        public bool ShowAppIxroVex { get; set; }
        public bool IsChargementStation { get; set; }
        public bool AskForClientAlias { get; set; }
        public bool AskForLocator { get; set; }
        public bool ForceAskForLocator { get; set; }
        /// <summary>
        /// Each extra button is defined by this nullable switch, its Url and Color here, and its
        /// text taken from the current translation.
        /// </summary>
        public bool? ExtraButtonOne { get; set; }
        public string ExtraButtonOneUrl { get; set; }
        public string ExtraButtonOneColor { get; set; }
        public bool? ExtraButtonTwo { get; set; }
        public string ExtraButtonTwoUrl { get; set; }
        public string ExtraButtonTwoColor { get; set; }
        public bool? ForceLoyalty { get; set; }
        public bool? AutoUpdate { get; set; }
        public int? AutoUpdateHour { get; set; }
        public int? PaymentAttemptsFail { get; set; }
        public string AskForBag { get; set; }
        public string AskForPackage { get; set; }
        public int? PaySuccessBehaviour { get; set; }
    }
}
