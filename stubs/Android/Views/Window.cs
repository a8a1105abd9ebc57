// Stand-in for Mono.Android (Android.Views: Window, ViewTreeObserver, ViewPropertyAnimator, MotionEvent, KeyEvent and
// the view enums): an activity's or dialog's window with its decor view, focus and flags.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Widget;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0,
        CenterHorizontal = 1,
        Left = 3,
        Right = 5,
        FillHorizontal = 7,
        CenterVertical = 16,
        Center = 17,
        Top = 48,
        Bottom = 80,
        FillVertical = 112,
        Fill = 119,
        Start = 8388611,
        End = 8388613,
    }

    [Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 128,
        Fullscreen = 1024,
        ForceNotFullscreen = 2048,
        Secure = 8192,
        LayoutNoLimits = 512,
        DrawsSystemBarBackgrounds = unchecked((int)0x80000000),
    }

    [Flags]
    public enum StatusBarVisibility
    {
        Visible = 0,
        LowProfile = 1,
        Hidden = 1,
        HideNavigation = 2,
        Fullscreen = 4,
        LayoutStable = 256,
        LayoutFullscreen = 1024,
        ImmersiveSticky = 4096,
    }

    [Flags]
    public enum SoftInput
    {
        StateUnspecified = 0,
        StateHidden = 2,
        StateAlwaysHidden = 3,
        StateVisible = 4,
        AdjustResize = 16,
        AdjustPan = 32,
        AdjustNothing = 48,
    }

    /// <summary>The root of a window: a frame holding the content frame (id android:id/content).</summary>
    sealed class DecorView : FrameLayout
    {
        public DecorView(Context context, Window window) : base(context)
        {
            Window = window;
            Content = new FrameLayout(context) { Id = Android.Resource.Id.Content };
            AddView(Content, new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent));
        }

        public Window Window { get; }
        public FrameLayout Content { get; }
    }

    public partial class Window : Java.Lang.Object
    {
        readonly DecorView decor;
        readonly Func<bool> onScreen;
        readonly Android.OS.Binder token = new Android.OS.Binder();

        internal Window(Context context, Func<bool> onScreen)
        {
            Context = context;
            this.onScreen = onScreen;
            decor = new DecorView(context, this);
        }

        public Context Context { get; }
        public View DecorView => decor;
        internal ViewGroup ContentParent => decor.Content;
        internal bool IsOnScreen => onScreen();
        internal Android.OS.IBinder Token => token;

        public WindowManagerFlags Flags { get; private set; }
        public SoftInput SoftInputMode { get; private set; }
        public Android.Graphics.Color StatusBarColor { get; set; }
        public Android.Graphics.Color NavigationBarColor { get; set; }
        public Android.Graphics.Drawables.Drawable BackgroundDrawable { get; private set; }

        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => Flags = (Flags & ~mask) | (flags & mask);
        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;
        public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;
        public void SetSoftInputMode(SoftInput mode) => SoftInputMode = mode;
        public void SetStatusBarColor(Android.Graphics.Color color) => StatusBarColor = color;
        public void SetBackgroundDrawable(Android.Graphics.Drawables.Drawable drawable) => BackgroundDrawable = drawable;
        public void SetBackgroundDrawableResource(int resId) => BackgroundDrawable = Context.Resources.GetDrawable(resId);
        public void SetLayout(int width, int height) { }
        public void SetGravity(GravityFlags gravity) { }

        public View FindViewById(int id) => decor.FindViewById(id);

        public View CurrentFocus => FocusedView;

        internal View FocusedView { get; private set; }

        internal void SetFocus(View view)
        {
            var old = FocusedView;
            if (old == view)
                return;
            FocusedView = view;
            old?.OnFocusChanged(false);
            view?.OnFocusChanged(true);
        }

        internal void SetContentView(View view)
        {
            var content = decor.Content;
            content.RemoveAllViews();
            if (view != null)
                content.AddView(view, view.LayoutParameters ?? new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
        }
    }

    public sealed partial class ViewTreeObserver : Java.Lang.Object
    {
        bool scheduled;

        public event EventHandler GlobalLayout;
        public event EventHandler PreDraw;

        public bool IsAlive => true;

        internal void Merge(ViewTreeObserver other)
        {
            GlobalLayout += other.GlobalLayout;
            PreDraw += other.PreDraw;
        }

        /// <summary>A layout pass after the current UI work: the listeners hear of it once however many changes there were.</summary>
        internal void ScheduleGlobalLayout()
        {
            if (scheduled || (GlobalLayout == null && PreDraw == null))
                return;
            scheduled = true;
            Android.OS.Looper.MainLooper.Post(() =>
            {
                scheduled = false;
                GlobalLayout?.Invoke(this, EventArgs.Empty);
                PreDraw?.Invoke(this, EventArgs.Empty);
            });
        }

        public void DispatchOnGlobalLayout() => GlobalLayout?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>View animations end at once: the target values are set when the animation starts, then the end action runs.</summary>
    public partial class ViewPropertyAnimator : Java.Lang.Object
    {
        readonly View view;
        readonly List<Action<View>> changes = new List<Action<View>>();
        Java.Lang.IRunnable endAction;
        Java.Lang.IRunnable startAction;
        bool posted;

        internal ViewPropertyAnimator(View view) { this.view = view; }

        public long Duration { get; private set; } = 300;
        public long StartDelay { get; private set; }

        ViewPropertyAnimator Change(Action<View> change)
        {
            changes.Add(change);
            if (!posted)
            {
                posted = true;
                view.Post(Start);
            }
            return this;
        }

        public ViewPropertyAnimator Alpha(float value) => Change(v => v.Alpha = value);
        public ViewPropertyAnimator ScaleX(float value) => Change(v => v.ScaleX = value);
        public ViewPropertyAnimator ScaleY(float value) => Change(v => v.ScaleY = value);
        public ViewPropertyAnimator Rotation(float value) => Change(v => v.Rotation = value);
        public ViewPropertyAnimator TranslationX(float value) => Change(v => v.TranslationX = value);
        public ViewPropertyAnimator TranslationY(float value) => Change(v => v.TranslationY = value);
        public ViewPropertyAnimator TranslationZ(float value) => Change(v => v.TranslationZ = value);
        public ViewPropertyAnimator TranslationXBy(float value) => Change(v => v.TranslationX += value);
        public ViewPropertyAnimator TranslationYBy(float value) => Change(v => v.TranslationY += value);

        public ViewPropertyAnimator SetDuration(long duration)
        {
            Duration = duration;
            return this;
        }

        public ViewPropertyAnimator SetStartDelay(long startDelay)
        {
            StartDelay = startDelay;
            return this;
        }

        public ViewPropertyAnimator WithStartAction(Java.Lang.IRunnable runnable)
        {
            startAction = runnable;
            return this;
        }

        public ViewPropertyAnimator WithEndAction(Java.Lang.IRunnable runnable)
        {
            endAction = runnable;
            return this;
        }

        public void Start()
        {
            var pending = new List<Action<View>>(changes);
            var start = startAction;
            var end = endAction;
            changes.Clear();
            startAction = null;
            endAction = null;
            posted = false;
            if (pending.Count == 0 && start == null && end == null)
                return;
            start?.Run();
            foreach (var change in pending)
                change(view);
            if (end != null)
                view.Post(end.Run);
        }

        public void Cancel()
        {
            changes.Clear();
            startAction = null;
            endAction = null;
        }
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
        Outside = 4,
    }

    public sealed partial class MotionEvent : Java.Lang.Object
    {
        float x;
        float y;

        MotionEvent() { }

        public MotionEventActions Action { get; private set; }
        public MotionEventActions ActionMasked => Action;
        public long DownTime { get; private set; }
        public long EventTime { get; private set; }
        public float RawX => x;
        public float RawY => y;
        public float GetX() => x;
        public float GetY() => y;

        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState) =>
            new MotionEvent { DownTime = downTime, EventTime = eventTime, Action = action, x = x, y = y };

        public void Recycle() { }
    }

    public enum Keycode
    {
        Back = 4,
        Enter = 66,
        Del = 67,
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1,
    }

    public partial class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code)
        {
            Action = action;
            KeyCode = code;
        }

        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
    }
}

namespace Android.Views.InputMethods
{
    [Flags]
    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1,
        NotAlways = 2,
    }

    [Flags]
    public enum ShowFlags
    {
        Implicit = 1,
        Forced = 2,
    }

    public enum ImeAction
    {
        Unspecified = 0,
        None = 1,
        Go = 2,
        Search = 3,
        Send = 4,
        Next = 5,
        Done = 6,
        Previous = 7,
    }

    /// <summary>The on-screen keyboard: shown for a text field, hidden on request.</summary>
    public sealed partial class InputMethodManager : Java.Lang.Object
    {
        InputMethodManager() { }

        /// <summary>The view the keyboard types into, null when the keyboard is hidden.</summary>
        public View ServedView { get; private set; }

        public bool IsAcceptingText => ServedView != null;

        public bool ShowSoftInput(View view, ShowFlags flags)
        {
            ServedView = view;
            return true;
        }

        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags)
        {
            var shown = ServedView != null && windowToken != null && ServedView.WindowToken == windowToken;
            if (shown)
                ServedView = null;
            return shown;
        }

        public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags) { }
    }
}
