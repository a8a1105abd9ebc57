using Android.Graphics;
using Android.Text.Style;

namespace UnifiedAndroidUtils.Extensions
{
    /// <summary>
    /// Tipo de letra num troço do texto, para versões de Android anteriores à 28 (sem TypefaceSpan(Typeface)).
    /// </summary>
    public class TypefaceSpanExtension : TypefaceSpan
    {
        public TypefaceSpanExtension(Typeface typeface)
            : base(typeface)
        {
        }
    }
}
