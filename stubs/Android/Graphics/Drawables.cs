// Stand-in for Mono.Android (Android.Graphics.Drawables): drawables as colours or blank placeholders of the app's
// drawable files (their name is kept so the device can tell them apart).

namespace Android.Graphics.Drawables
{
    public abstract partial class Drawable : Java.Lang.Object
    {
        public Rect Bounds { get; } = new Rect();
        /// <summary>The tint colour set with SetTint, null when none.</summary>
        public Color? Tint { get; private set; }

        public void SetBounds(int left, int top, int right, int bottom) => Bounds.Set(left, top, right, bottom);
        public void SetTint(int tintColor) => Tint = new Color(tintColor);
        public void ClearColorFilter() => Tint = null;

        public virtual void Draw(Canvas canvas) { }
    }

    public partial class ColorDrawable : Drawable
    {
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

        public override string ToString() => resourceName != null ? "@" + resourceName : "bitmap";
    }
}
