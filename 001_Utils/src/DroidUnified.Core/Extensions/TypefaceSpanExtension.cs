using Android.Graphics;
using Android.Text;
using Android.Text.Style;

namespace UnifiedAndroidUtils.Extensions
{
    /// <summary>
    /// Typeface over a stretch of the text, for Android versions before 28 (without TypefaceSpan(Typeface)).
    /// </summary>
    public class TypefaceSpanExtension : TypefaceSpan
    {
        private readonly Typeface _typeface;

        /// <summary>
        /// The base family name is left empty; both overrides below set this typeface directly, so
        /// the name passed to the base is never used.
        /// </summary>
        public TypefaceSpanExtension(Typeface typeface)
            : base(string.Empty)
        {
            _typeface = typeface;
        }

        public override void UpdateDrawState(TextPaint ds)
        {
            ds.SetTypeface(_typeface);
        }

        /// <summary>
        /// Measuring uses the same typeface as drawing, so text widths match the glyphs that are
        /// actually drawn.
        /// </summary>
        public override void UpdateMeasureState(TextPaint paint)
        {
            paint.SetTypeface(_typeface);
        }
    }
}
