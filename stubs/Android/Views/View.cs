// Stand-in for Mono.Android (Android.Views.View): a view with id, tag, visibility, enabled state, click/
// touch/focus events, background, layout parameters and a plain geometry (sizes come from the layout parameters,
// the parent and the screen once the view is on screen).
using System;
using System.Collections.Generic;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Views
{
    public partial interface IViewParent { }

    public partial class View
    {
        public const int NoId = -1;

        /// <summary>Height of a leaf view laid out with wrap_content (48dp on the device's screen).</summary>
        internal const int DefaultHeight = 144;

        ViewStates visibility = ViewStates.Visible;
        bool enabled = true;
        ViewGroup.LayoutParams layoutParameters;
        ViewTreeObserver treeObserver;
        ViewPropertyAnimator animator;

        public int Id { get; set; } = NoId;
        public Java.Lang.Object Tag { get; set; }

        public Resources Resources => Context?.Resources ?? Resources.App;

        public ViewStates Visibility
        {
            get => visibility;
            set
            {
                if (visibility == value)
                    return;
                visibility = value;
                OnLayoutChanged();
            }
        }

        public virtual bool Enabled
        {
            get => enabled;
            set => enabled = value;
        }

        public IViewParent Parent { get; internal set; }

        public ViewGroup.LayoutParams LayoutParameters
        {
            get => layoutParameters;
            set
            {
                layoutParameters = value;
                OnLayoutChanged();
            }
        }

        public Drawable Background { get; set; }
        public ColorStateList BackgroundTintList { get; set; }
        public float Elevation { get; set; }
        public float Alpha { get; set; } = 1f;
        public float ScaleX { get; set; } = 1f;
        public float ScaleY { get; set; } = 1f;
        public float TranslationX { get; set; }
        public float TranslationY { get; set; }
        public float TranslationZ { get; set; }
        public string TransitionName { get; set; }
        public bool SaveEnabled { get; set; } = true;
        public StatusBarVisibility SystemUiVisibility { get; set; }
        public bool Clickable { get; set; }
        public bool LongClickable { get; set; }
        public bool Focusable { get; set; }
        public bool FocusableInTouchMode { get; set; }
        public int MinimumHeight { get; private set; }
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }

        public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);
        public void SetBackgroundResource(int resid) => Background = resid == 0 ? null : Resources.GetDrawable(resid);

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        public void SetMinimumHeight(int minHeight) => MinimumHeight = minHeight;
        /// <summary>
        /// The minimum width is ignored here, while Android keeps it and uses it when measuring the
        /// view.
        /// </summary>
        public void SetMinimumWidth(int minWidth) { }

        // ----- tree and window

        /// <summary>The topmost ancestor (itself when it has no parent).</summary>
        public View RootView
        {
            get
            {
                var view = this;
                while (view.Parent is View parent)
                    view = parent;
                return view;
            }
        }

        /// <summary>The window this view is in (an activity's or a dialog's), when its root is that window's decor view.</summary>
        internal Window AttachedWindow => (RootView as DecorView)?.Window;

        public bool IsAttachedToWindow => AttachedWindow?.IsOnScreen == true;

        /// <summary>True when this view and all its ancestors are visible and it is on screen.</summary>
        public bool IsShown
        {
            get
            {
                for (View view = this; view != null; view = view.Parent as View)
                {
                    if (view.visibility != ViewStates.Visible)
                        return false;
                }
                return IsAttachedToWindow;
            }
        }

        public Android.OS.IBinder WindowToken => IsAttachedToWindow ? AttachedWindow.Token : null;

        public ViewTreeObserver ViewTreeObserver
        {
            get
            {
                var root = RootView;
                return root.treeObserver ??= new ViewTreeObserver();
            }
        }

        /// <summary>When a detached tree joins another, its tree observer's listeners move to the new root's (as on Android).</summary>
        internal void MergeTreeObserverInto(View newRoot)
        {
            if (treeObserver == null || newRoot == this)
                return;
            newRoot.ViewTreeObserver.Merge(treeObserver);
            treeObserver = null;
        }

        internal void OnLayoutChanged()
        {
            if (IsAttachedToWindow)
                ViewTreeObserver.ScheduleGlobalLayout();
        }

        public View FindViewById(int id) => id == NoId ? null : FindViewTraversal(id);

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        internal virtual View FindViewTraversal(int id) => Id == id ? this : null;

        public View FindViewWithTag(Java.Lang.Object tag) => tag == null ? null : FindViewWithTagTraversal(tag);

        internal virtual View FindViewWithTagTraversal(Java.Lang.Object tag) => tag.Equals(Tag) ? this : null;

        // ----- geometry: laid out from the layout parameters once on screen

        ViewGroup ParentGroup => Parent as ViewGroup;

        /// <summary>Height when wrapping its content: a line for a plain view, its children for a group.</summary>
        internal virtual int WrapHeight() => Math.Max(DefaultHeight, MinimumHeight);

        internal int IntrinsicHeight()
        {
            if (visibility == ViewStates.Gone)
                return 0;
            var height = layoutParameters?.Height ?? ViewGroup.LayoutParams.WrapContent;
            return height >= 0 ? height : WrapHeight();
        }

        internal int LaidOutHeight()
        {
            if (visibility == ViewStates.Gone)
                return 0;
            if (Parent == null)
                return this is DecorView ? Android.Util.DisplayMetrics.Device.HeightPixels : IntrinsicHeight();
            var height = layoutParameters?.Height ?? ViewGroup.LayoutParams.WrapContent;
            if (height >= 0)
                return height;
            if (height == ViewGroup.LayoutParams.MatchParent && ParentGroup != null && !ParentGroup.WrapsHeight)
                return ParentGroup.LaidOutHeight();
            return WrapHeight();
        }

        internal int LaidOutWidth()
        {
            if (visibility == ViewStates.Gone)
                return 0;
            var width = layoutParameters?.Width ?? ViewGroup.LayoutParams.MatchParent;
            if (width >= 0)
                return width;
            return ParentGroup?.LaidOutWidth() ?? Android.Util.DisplayMetrics.Device.WidthPixels;
        }

        /// <summary>
        /// Sizes are worked out from the layout parameters, the parent and the screen on every
        /// read, with no measure and layout pass as on Android; a view that is not on screen reads
        /// 0.
        /// </summary>
        public int Width => IsAttachedToWindow ? LaidOutWidth() : 0;
        public int Height => IsAttachedToWindow ? LaidOutHeight() : 0;
        /// <summary>
        /// The measured sizes are simply the laid-out ones, whereas on Android they come from the
        /// last measure pass and can differ from Width and Height.
        /// </summary>
        public int MeasuredWidth => Width;
        public int MeasuredHeight => Height;
        public int Left => IsAttachedToWindow && ParentGroup != null ? ParentGroup.ChildLeft(this) : 0;
        public int Top => IsAttachedToWindow && ParentGroup != null ? ParentGroup.ChildTop(this) : 0;
        public int Right => Left + Width;
        public int Bottom => Top + Height;

        /// <summary>
        /// The frame always covers the whole screen here, while Android leaves out the status bar
        /// and the on-screen keyboard.
        /// </summary>
        public void GetWindowVisibleDisplayFrame(Rect outRect) =>
            outRect.Set(0, 0, Android.Util.DisplayMetrics.Device.WidthPixels, Android.Util.DisplayMetrics.Device.HeightPixels);

        /// <summary>
        /// Only the background is drawn; Android's Draw also draws the view's content through
        /// OnDraw, its foreground and its scroll bars.
        /// </summary>
        public virtual void Draw(Canvas canvas)
        {
            if (Background == null)
                return;
            Background.SetBounds(0, 0, canvas.Width, canvas.Height);
            Background.Draw(canvas);
        }

        // ----- the UI thread

        public bool Post(Action action)
        {
            Android.OS.Looper.MainLooper.Post(action);
            return true;
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            Android.OS.Looper.MainLooper.Post(action, delayMillis);
            return true;
        }

        public ViewPropertyAnimator Animate() => animator ??= new ViewPropertyAnimator(this);

        // ----- input

        public event EventHandler Click;
        public event EventHandler<TouchEventArgs> Touch;
        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public partial class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public MotionEvent Event { get; }
            public bool Handled { get; set; }
        }

        public partial class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }
            public bool HasFocus { get; }
        }

        public bool HasOnClickListeners => Click != null;

        /// <summary>Calls the click listener (plays no sound); true when there was one.</summary>
        public virtual bool PerformClick()
        {
            var handler = Click;
            handler?.Invoke(this, EventArgs.Empty);
            return handler != null;
        }

        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            var handler = Touch;
            if (handler != null && Enabled)
            {
                var args = new TouchEventArgs(true, e);
                handler(this, args);
                if (args.Handled)
                    return true;
            }
            return OnTouchEvent(e);
        }

        public virtual bool OnTouchEvent(MotionEvent e)
        {
            if (!Enabled)
                return Clickable || LongClickable;
            // Any Up event clicks here, without checking that the press began on the view or
            // stayed inside it, as Android does.
            if (e.Action == MotionEventActions.Up)
                return PerformClick() || Clickable;
            return Clickable || Click != null;
        }

        /// <summary>A finger tap: down and up go to its touch listeners; the up, unless handled, clicks it.</summary>
        internal bool SimulateTap()
        {
            if (!IsShown || !Enabled)
                return false;
            if (FocusableInTouchMode)
                RequestFocus();
            DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, Width / 2f, Height / 2f, 0));
            DispatchTouchEvent(MotionEvent.Obtain(0, 100, MotionEventActions.Up, Width / 2f, Height / 2f, 0));
            return true;
        }

        public bool HasFocus
        {
            get
            {
                for (var view = AttachedWindow?.FocusedView; view != null; view = view.Parent as View)
                {
                    if (view == this)
                        return true;
                }
                return false;
            }
        }

        internal virtual bool TakesFocus => (Focusable || FocusableInTouchMode) && Enabled && visibility == ViewStates.Visible;

        public virtual bool RequestFocus()
        {
            var window = AttachedWindow;
            if (window == null || !TakesFocus)
                return false;
            window.SetFocus(this);
            return true;
        }

        public virtual void ClearFocus()
        {
            var window = AttachedWindow;
            if (window?.FocusedView == this)
                window.SetFocus(null);
        }

        internal void OnFocusChanged(bool gainFocus) => FocusChange?.Invoke(this, new FocusChangeEventArgs(gainFocus));

        // ----- saved state (what a fragment's views keep while the fragment waits on the back stack)

        /// <summary>The state this view saves (an edit text's text, a check box's check), null when none.</summary>
        internal virtual object SaveState() => null;

        internal virtual void RestoreState(object state) { }

        /// <summary>Saves the state of every view with an id in this tree (as Android's saveHierarchyState), keyed by the
        /// view's place in the tree so that views sharing an id (an included block used twice) keep their own.</summary>
        internal void SaveHierarchyState(Dictionary<string, object> container, string path = "")
        {
            if (Id != NoId && SaveEnabled && SaveState() is object state)
                container[path + "#" + Id] = state;
            if (this is ViewGroup group)
            {
                for (var i = 0; i < group.ChildCount; i++)
                    group.GetChildAt(i).SaveHierarchyState(container, path + "/" + i);
            }
        }

        internal void RestoreHierarchyState(Dictionary<string, object> container, string path = "")
        {
            if (Id != NoId && SaveEnabled && container.TryGetValue(path + "#" + Id, out var state))
                RestoreState(state);
            if (this is ViewGroup group)
            {
                for (var i = 0; i < group.ChildCount; i++)
                    group.GetChildAt(i).RestoreHierarchyState(container, path + "/" + i);
            }
        }
    }
}
