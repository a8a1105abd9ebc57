using Android.Content;
using Android.Text.Style;

namespace UnifiedAndroidUtils.Extensions
{
    /// <summary>
    /// Image (drawable) in the middle of the text, centred on the line or on the text's baseline.
    /// </summary>
    public class ImageSpanExtension : ImageSpan
    {
        public ImageSpanExtension(Context context, int resourceId, bool centered)
            : base(context, resourceId, centered ? SpanAlign.Center : SpanAlign.Baseline)
        {
        }
    }
}
