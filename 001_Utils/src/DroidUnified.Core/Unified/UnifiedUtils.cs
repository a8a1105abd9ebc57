using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace IxroVex.Unified
{
    /// <summary>
    /// Common formatting and validations (Portuguese rules: NIF, postal code, phone number).
    /// </summary>
    public static class UnifiedUtils
    {
        /// <summary>
        /// Valid prefixes of a Portuguese NIF (individuals, companies and special regimes).
        /// </summary>
        private static readonly string[] TaxIdPrefixes = { "1", "2", "3", "5", "6", "8", "45", "70", "71", "72", "74", "75", "77", "79", "90", "91", "98", "99" };

        public static string GetCurrencyString(decimal? value, string culture = "pt-PT", bool withSymbol = true)
        {
            var cultureInfo = CultureInfo.GetCultureInfo(culture);
            var amount = value ?? 0;

            if (withSymbol)
                return amount.ToString("C", cultureInfo);

            return amount.ToString("N" + cultureInfo.NumberFormat.CurrencyDecimalDigits, cultureInfo);
        }

        public static string GetCurrencyString(double? value, string culture = "pt-PT", bool withSymbol = true)
        {
            return GetCurrencyString((decimal?)value, culture, withSymbol);
        }

        /// <summary>
        /// NIF: 9 digits, a valid prefix and a check digit (modulo 11).
        /// </summary>
        public static bool ValidatePortugueseTaxId(string taxId)
        {
            taxId = taxId?.Trim();
            if (taxId == null || !Regex.IsMatch(taxId, @"^\d{9}$"))
                return false;

            if (!TaxIdPrefixes.Any(prefix => taxId.StartsWith(prefix)))
                return false;

            var sum = 0;
            for (var i = 0; i < 8; i++)
                sum += (taxId[i] - '0') * (9 - i);

            var checkDigit = 11 - sum % 11;
            if (checkDigit >= 10)
                checkDigit = 0;

            return checkDigit == taxId[8] - '0';
        }

        /// <summary>
        /// Postal code: XXXX-XXX.
        /// </summary>
        public static bool ValidatePortuguesePostalCode(string postalCode)
        {
            return postalCode != null && Regex.IsMatch(postalCode.Trim(), @"^[1-9]\d{3}-\d{3}$");
        }

        /// <summary>
        /// Phone number: 9 digits, landline (2), nomadic (3) or mobile (9), with or without the +351 country code.
        /// </summary>
        public static bool ValidatePortuguesePhoneNumber(string phoneNumber)
        {
            if (phoneNumber == null)
                return false;

            var number = Regex.Replace(phoneNumber, @"\s", "");
            return Regex.IsMatch(number, @"^(\+351|00351)?[239]\d{8}$");
        }

        public static bool ValidateEmailSimple(string email)
        {
            return email != null && Regex.IsMatch(email.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        /// <summary>
        /// Wraps the HTML in a document that loads the app's style sheet (fonts).
        /// </summary>
        public static string AddHtmlFontScript(string html, string stylesheetHref)
        {
            var head = "<meta name=\"viewport\" content=\"width=device-width, initial-scale=1\">";
            if (!string.IsNullOrWhiteSpace(stylesheetHref))
                head += $"<link rel=\"stylesheet\" type=\"text/css\" href=\"{stylesheetHref}\">";

            return $"<html><head>{head}</head><body>{html ?? ""}</body></html>";
        }
    }
}
