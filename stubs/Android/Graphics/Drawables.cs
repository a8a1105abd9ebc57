// Stand-in for Mono.Android (Android.Graphics.Drawables): drawables as colours or blank placeholders of the app's
// drawable files (their name is kept so the device can tell them apart).
using System;

namespace Android.Graphics.Drawables
{
    public abstract partial class Drawable : Java.Lang.Object
    {
        public Rect Bounds { get; } = new Rect();
        public int Alpha { get; set; } = 255;
        /// <summary>The tint colour set with SetTint/SetColorFilter, null when none.</summary>
        public Color? Tint { get; private set; }
        public virtual int IntrinsicWidth => -1;
        public virtual int IntrinsicHeight => -1;

        public void SetBounds(int left, int top, int right, int bottom) => Bounds.Set(left, top, right, bottom);
        public void SetTint(int tintColor) => Tint = new Color(tintColor);
        public void SetColorFilter(Color color, PorterDuff.Mode mode) => Tint = color;
        public void ClearColorFilter() => Tint = null;
        public Drawable Mutate() => this;

        public virtual void Draw(Canvas canvas) { }
    }

    public partial class ColorDrawable : Drawable
    {
        public ColorDrawable() { }
        public ColorDrawable(Color color) { Color = color; }

        public Color Color { get; set; }

        public override void Draw(Canvas canvas)
        {
            var color = Tint ?? Color;
            canvas.DrawRect(Bounds.Left, Bounds.Top, Bounds.Right, Bounds.Bottom, new Paint { Color = color });
        }

        public override string ToString() => Color.ToString();
    }

    /// <summary>An image: a bitmap, or the blank placeholder of an app drawable file (e.g. "drawable/logo").</summary>
    public partial class BitmapDrawable : Drawable
    {
        readonly string resourceName;

        internal BitmapDrawable(string resourceName) { this.resourceName = resourceName; }

        public BitmapDrawable(Android.Content.Res.Resources res, Bitmap bitmap) { Bitmap = bitmap; }

        public Bitmap Bitmap { get; }
        public override int IntrinsicWidth => Bitmap?.Width ?? -1;
        public override int IntrinsicHeight => Bitmap?.Height ?? -1;

        public override string ToString() => resourceName != null ? "@" + resourceName : "bitmap";
    }

    public partial class GradientDrawable : Drawable
    {
        public GradientDrawable() { }

        public Color Color { get; private set; }
        public float CornerRadius { get; set; }

        public void SetColor(int argb) => Color = new Color(argb);
        public void SetCornerRadius(float radius) => CornerRadius = radius;
        public void SetStroke(int width, int color) { }

        public override string ToString() => Color.ToString();
    }
}

namespace Android.Graphics
{
    public partial class PorterDuff : Java.Lang.Object
    {
        public enum Mode
        {
            Clear = 0,
            Src = 1,
            SrcAtop = 9,
            SrcIn = 5,
            Multiply = 13,
        }
    }
}
