namespace Unified.Droid.Extensions
{
    public static class StringExtension
    {
        /// <summary>
        /// Código do cartão lido pelo QR code: o prefixo configurado seguido do número do cartão.
        /// </summary>
        public static string MaskCardCodeSimple(this string cardCode, string prefix)
        {
            return (prefix ?? "") + (cardCode ?? "");
        }
    }
}
