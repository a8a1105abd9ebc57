// Stand-in for Mono.Android (Android.Views.ViewGroup): a view holding children, recursive look-ups, and the layout
// parameter families.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Views
{
    public partial class ViewGroup : IViewParent
    {
        readonly List<View> children = new List<View>();

        public int ChildCount => children.Count;

        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

        public Android.Animation.LayoutTransition LayoutTransition { get; set; }
        /// <summary>
        /// The flag is ignored, while Android uses it to decide whether children are clipped to
        /// this group's bounds.
        /// </summary>
        public void SetClipChildren(bool clipChildren) { }

        public void AddView(View child) => AddView(child, -1);

        public void AddView(View child, int index) => AddView(child, index, child.LayoutParameters ?? GenerateDefaultLayoutParams());

        public void AddView(View child, LayoutParams @params) => AddView(child, -1, @params);

        public virtual void AddView(View child, int index, LayoutParams @params)
        {
            if (child == null)
                throw new ArgumentNullException(nameof(child));
            if (child.Parent != null)
                throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            child.LayoutParameters = @params;
            if (index < 0 || index > children.Count)
                children.Add(child);
            else
                children.Insert(index, child);
            child.Parent = this;
            child.MergeTreeObserverInto(RootView);
            OnViewAdded(child);
            OnLayoutChanged();
        }

        public void RemoveView(View view)
        {
            var index = children.IndexOf(view);
            if (index >= 0)
                RemoveViewAt(index);
        }

        public virtual void RemoveViewAt(int index)
        {
            var child = children[index];
            var window = AttachedWindow;
            if (window != null && child.HasFocus)
                window.SetFocus(null);
            children.RemoveAt(index);
            child.Parent = null;
            OnViewRemoved(child);
            OnLayoutChanged();
        }

        public void RemoveAllViews()
        {
            while (children.Count > 0)
                RemoveViewAt(children.Count - 1);
        }

        public virtual void OnViewAdded(View child) { }
        public virtual void OnViewRemoved(View child) { }

        protected virtual LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);

        internal override View FindViewTraversal(int id)
        {
            if (Id == id)
                return this;
            foreach (var child in children)
            {
                var found = child.FindViewTraversal(id);
                if (found != null)
                    return found;
            }
            return null;
        }

        internal override View FindViewWithTagTraversal(Java.Lang.Object tag)
        {
            if (tag.Equals(Tag))
                return this;
            foreach (var child in children)
            {
                var found = child.FindViewWithTagTraversal(tag);
                if (found != null)
                    return found;
            }
            return null;
        }

        public override bool RequestFocus()
        {
            if (TakesFocus)
                return base.RequestFocus();
            return children.Any(child => child.Visibility == ViewStates.Visible && child.RequestFocus());
        }

        /// <summary>
        /// Each visible child's background is drawn on this same canvas at the child's computed
        /// bounds, and nothing deeper is drawn. Android instead calls each child's own Draw on a
        /// canvas moved to that child, so grandchildren and content are drawn too.
        /// </summary>
        public override void Draw(Android.Graphics.Canvas canvas)
        {
            base.Draw(canvas);
            foreach (var child in children.Where(c => c.Visibility == ViewStates.Visible))
            {
                var top = child.Top;
                var bottom = Math.Min(canvas.Height, top + child.Height);
                if (child.Background != null && bottom > top)
                {
                    child.Background.SetBounds(child.Left, top, child.Left + child.Width, bottom);
                    child.Background.Draw(canvas);
                }
            }
        }

        // ----- geometry: children stack vertically (a vertical LinearLayout, a scroll view) or overlap

        internal virtual bool StacksVertically => false;
        internal virtual bool StacksHorizontally => false;

        internal bool WrapsHeight => (LayoutParameters?.Height ?? LayoutParams.WrapContent) == LayoutParams.WrapContent && Parent != null;

        internal override int WrapHeight()
        {
            var visible = children.Where(c => c.Visibility != ViewStates.Gone).Select(c => c.IntrinsicHeight()).ToList();
            var content = visible.Count == 0 ? 0 : StacksVertically ? visible.Sum() : visible.Max();
            return Math.Max(content + PaddingTop + PaddingBottom, MinimumHeight);
        }

        /// <summary>
        /// Margins in MarginLayoutParams are never added to these positions or to WrapHeight,
        /// unlike Android's LinearLayout, which counts them.
        /// </summary>
        internal int ChildTop(View child)
        {
            if (!StacksVertically)
                return PaddingTop;
            var top = PaddingTop;
            foreach (var sibling in children)
            {
                if (sibling == child)
                    break;
                top += sibling.LaidOutHeight();
            }
            return top;
        }

        internal int ChildLeft(View child)
        {
            if (!StacksHorizontally)
                return PaddingLeft;
            var left = PaddingLeft;
            foreach (var sibling in children)
            {
                if (sibling == child)
                    break;
                left += sibling.LaidOutWidth();
            }
            return left;
        }

        public partial class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public LayoutParams(LayoutParams source) : this(source.Width, source.Height) { }

            public int Width { get; set; }
            public int Height { get; set; }
        }

        public partial class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }

            public MarginLayoutParams(LayoutParams source) : base(source)
            {
                if (source is MarginLayoutParams margins)
                    SetMargins(margins.LeftMargin, margins.TopMargin, margins.RightMargin, margins.BottomMargin);
            }

            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
        }
    }
}
