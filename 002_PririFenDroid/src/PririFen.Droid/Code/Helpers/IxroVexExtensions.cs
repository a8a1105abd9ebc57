/*
 * Extension helpers that turn loyalty and promotion model objects into UI decisions and display
 * text: whether a transaction may still be rated, which notification category a message code maps
 * to, and localized status and discount labels for vouchers. It also holds two string formatters,
 * one for phone numbers and one for names. The voucher text methods read resource strings through
 * the Activity passed in, so they need a live activity; the other methods depend only on their
 * input.
 */
using System;
using System.Linq;
using RestaurantApp;
using RestaurantApp.Model;

namespace PririFen.Droid.Code
{
    public static class IxroVexExtensions
    {
        /// <summary>
        /// A transaction is rateable only when every check passes: it has at least one item detail
        /// (null counts as none), Classificacao is not yet positive, at most seven calendar days
        /// have passed, and it earned points. The time of day is dropped before subtracting, so a
        /// purchase exactly 7 days ago still passes (7 is not greater than 7), while one 8 days ago
        /// fails.
        /// </summary>
        public static bool CanRate(this LoyaltyTransaction transaction)
        {
            if ((transaction.ItemsDetails == null) || (!transaction.ItemsDetails.Any()))
            {
                return false;
            }
            if (transaction.Classificacao > 0)
            {
                return false;
            }
            if ((DateTime.Now.Date - transaction.DATAHORA.Date) > TimeSpan.FromDays(7))
            {
                return false;
            }
            if (transaction.Pontos <= 0)
            {
                return false;
            }
            return true;
        }
        public static NotificationType GetNotificationType(this InboxMessage notification)
        {
            // Codes are matched case-sensitively; any other value, including null, falls through
            // to Unknown.
            switch (notification.LinkPathIcon)
            {
                case "MENU":
                    return NotificationType.Point;
                case "NEWS":
                    return NotificationType.News;
                case "AVAL":
                    return NotificationType.Rating;
                case "ORDER":
                    return NotificationType.Order;
                case "DSF":
                    return NotificationType.Challenge;
            }
            return NotificationType.Unknown;
        }

        /// <summary>
        /// Unknown is the first member, so a default-initialized NotificationType is Unknown.
        /// </summary>
        public enum NotificationType
        {
            Unknown,
            Point,
            News,
            Rating,
            Order,
            Challenge
        }

        public static string GetStatusText(this PromotionVoucher voucher, Activity activity)
        {
            var statusText = "";
            // UNKNOWN is shown with the expired text; an ESTADOEnum value outside the four cases
            // leaves the empty string.
            switch (voucher.ESTADOEnum)
            {
                case PromotionVoucher.ESTADOENUM.UNKNOWN:
                    statusText = activity.GetString(Resource.String.vouchers_voucher_expired);
                    break;
                case PromotionVoucher.ESTADOENUM.USED:
                    statusText = activity.GetString(Resource.String.vouchers_voucher_redeemed);
                    break;
                case PromotionVoucher.ESTADOENUM.INACTIVE:
                    statusText = activity.GetString(Resource.String.vouchers_voucher_inactive);
                    break;
                case PromotionVoucher.ESTADOENUM.ACTIVE:
                    statusText = activity.GetString(Resource.String.vouchers_voucher_active);
                    break;
        }
            return statusText;
        }

        public static string GetDiscountText(this PromotionVoucher voucher, Activity activity)
        {
            string discountText = "";
            // Type codes 1 and 3 format VALOR into their resource templates. Every other code is
            // treated as a percentage, unless the voucher is tied to a product category. In that
            // case the label is one unit of the category name, so a category named Dessert gives
            // "1 Dessert".
            switch (voucher.COD_TIPOVALE)
            {
                case 1://VALOR_FIXO
                    discountText = string.Format(activity.GetString(Resource.String.vouchers_discount_value), voucher.VALOR);
                    break;
                case 3://PONTOS
                    discountText = string.Format(activity.GetString(Resource.String.vouchers_discount_points), voucher.VALOR);
                    break;
                default://PERCENTAGEM
                    if(voucher.COD_CATEGORIA_PRODUTO > 0)
                    {
                        discountText = $"1 {voucher.CATEGORIA_PRODUTO_NOME}";
                    }
                    else
                    {
                        discountText = string.Format(activity.GetString(Resource.String.vouchers_discount_percentage), voucher.VALOR);
                    }
                    break;
            }
            return discountText;
        }

        public static string GroupPhoneNumber(this string phoneNumber)
        {
            var groupedNumber = "";
            if (!string.IsNullOrWhiteSpace(phoneNumber))
            {
                var groupLimit = 3;
                // Walking the characters from the end and prepending each one anchors the groups
                // of three at the right, so a short group lands at the front: "12345" becomes "12
                // 345". When the length is a multiple of three, a leading space is added after the
                // last group and removed by the final Trim: "123456" builds " 123 456" and returns
                // "123 456". Null or whitespace-only input gives an empty string.
                foreach (var number in phoneNumber.Reverse())
                {
                    groupedNumber = $"{number.ToString()}{groupedNumber}";
                    groupLimit--;
                    if (groupLimit <= 0)
                    {
                        groupLimit = 3;
                        groupedNumber = $" {groupedNumber}";
                    }
                }
            }
            return groupedNumber.Trim();
        }

        public static string CleanName(this string name)
		{
            var nameString = name;
            // A name with no space is returned exactly as given, with no change of case; name must
            // not be null, since Contains is called on it directly.
            if (name.Contains(" "))
			{
                nameString = "";
                var textArray = name.Split(" ");
                for(int i = 0; i < textArray.Count(); i++)
				{
                    var text = textArray[i];
                    // Empty pieces from consecutive spaces are skipped, and each word is
                    // lowercased and then given an upper-case first letter, so "hELLO  wORLD"
                    // splits into "hELLO", "" and "wORLD" and becomes "Hello World".
                    if (text.Length > 0)
                    {
                        text = text.ToLowerInvariant();
                        var firstLetter = char.ToUpperInvariant(text[0]);
                        nameString = $"{nameString}{firstLetter}{text.Substring(1)}";
                        if (i < (textArray.Count() - 1))
                        {
                            nameString += " ";
                        }
                    }
                }
            }
            return nameString;
        }
    }
}
