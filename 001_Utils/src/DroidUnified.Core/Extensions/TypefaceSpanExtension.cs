using Android.Graphics;
using Android.Text.Style;

namespace UnifiedAndroidUtils.Extensions
{
    /// <summary>
    /// Typeface over a stretch of the text, for Android versions before 28 (without TypefaceSpan(Typeface)).
    /// </summary>
    public class TypefaceSpanExtension : TypefaceSpan
    {
        public TypefaceSpanExtension(Typeface typeface)
            : base(typeface)
        {
        }
    }
}
