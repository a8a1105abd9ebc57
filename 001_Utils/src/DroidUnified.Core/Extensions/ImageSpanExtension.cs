using Android.Content;
using Android.Text.Style;

namespace UnifiedAndroidUtils.Extensions
{
    /// <summary>
    /// Imagem (drawable) no meio do texto, centrada na linha ou na base do texto.
    /// </summary>
    public class ImageSpanExtension : ImageSpan
    {
        public ImageSpanExtension(Context context, int resourceId, bool centered)
            : base(context, resourceId, centered ? SpanAlign.Center : SpanAlign.Baseline)
        {
        }
    }
}
