namespace Unified.Droid.Extensions
{
    public static class StringExtension
    {
        /// <summary>
        /// Card code read from the QR code: the configured prefix followed by the card number.
        /// </summary>
        public static string MaskCardCodeSimple(this string cardCode, string prefix)
        {
            return (prefix ?? "") + (cardCode ?? "");
        }
    }
}
