// Stand-in for Mono.Android (Android.Widget: LinearLayout, RelativeLayout, FrameLayout, ScrollView,
// HorizontalScrollView): view groups with their layout parameters.
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1,
    }

    public partial class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public Orientation Orientation { get; set; } = Orientation.Horizontal;

        internal override bool StacksVertically => Orientation == Orientation.Vertical;
        internal override bool StacksHorizontally => Orientation == Orientation.Horizontal;

        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() =>
            Orientation == Orientation.Vertical ? new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent) : new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);

        /// <summary>
        /// The attributes argument is ignored, so the params hold only width and height. Android's
        /// LinearLayout.LayoutParams also read layout_weight, layout_gravity and margins from XML.
        /// </summary>
        internal override ViewGroup.LayoutParams CreateLayoutParams(int width, int height, LayoutAttributes attributes) => new LayoutParams(width, height);

        public new partial class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public partial class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>
        /// Only width and height are kept here. Android's RelativeLayout reads its positioning
        /// rules, such as layout_below, from the attributes.
        /// </summary>
        internal override ViewGroup.LayoutParams CreateLayoutParams(int width, int height, LayoutAttributes attributes) => new LayoutParams(width, height);

        public new partial class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public partial class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        internal override ViewGroup.LayoutParams CreateLayoutParams(int width, int height, LayoutAttributes attributes) => new LayoutParams(width, height);

        public new partial class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    /// <summary>Scrolls its one child vertically (all of it is on screen here; the scroll position is kept).</summary>
    public partial class ScrollView : FrameLayout
    {
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public partial class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        internal override bool StacksHorizontally => true;
    }
}
