// Stand-in for Mono.Android (Android.Views: Window, ViewTreeObserver, ViewPropertyAnimator, MotionEvent and the
// view enums): an activity's or dialog's window with its decor view, focus and flags.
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
        Center = 17,
        Top = 48,
        Start = 8388611,
    }

    [Flags]
    public enum WindowManagerFlags
    {
        Fullscreen = 1024,
    }

    [Flags]
    public enum StatusBarVisibility
    {
        Hidden = 1,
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
            this.onScreen = onScreen;
            decor = new DecorView(context, this);
        }

        public View DecorView => decor;
        internal ViewGroup ContentParent => decor.Content;
        internal bool IsOnScreen => onScreen();
        internal Android.OS.IBinder Token => token;

        public WindowManagerFlags Flags { get; private set; }

        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => Flags = (Flags & ~mask) | (flags & mask);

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
    }

    /// <summary>View animations end at once: the target values are set when the animation starts, then the end action runs.</summary>
    public partial class ViewPropertyAnimator : Java.Lang.Object
    {
        readonly View view;
        readonly List<Action<View>> changes = new List<Action<View>>();
        Java.Lang.IRunnable endAction;
        bool posted;

        internal ViewPropertyAnimator(View view) { this.view = view; }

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
        public ViewPropertyAnimator TranslationX(float value) => Change(v => v.TranslationX = value);
        public ViewPropertyAnimator TranslationY(float value) => Change(v => v.TranslationY = value);

        public ViewPropertyAnimator SetDuration(long duration)
        {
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
            var end = endAction;
            changes.Clear();
            endAction = null;
            posted = false;
            if (pending.Count == 0 && end == null)
                return;
            foreach (var change in pending)
                change(view);
            if (end != null)
                view.Post(end.Run);
        }
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
    }

    public sealed partial class MotionEvent : Java.Lang.Object
    {
        MotionEvent() { }

        public MotionEventActions Action { get; private set; }

        /// <summary>
        /// Only the action is kept; the times, coordinates and meta state that Android's Obtain
        /// stores are dropped.
        /// </summary>
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState) =>
            new MotionEvent { Action = action };
    }
}

namespace Android.Views.InputMethods
{
    [Flags]
    public enum HideSoftInputFlags
    {
        None = 0,
    }

    [Flags]
    public enum ShowFlags
    {
        Implicit = 1,
    }

    public enum ImeAction
    {
        Done = 6,
    }

    /// <summary>The on-screen keyboard: shown for a text field, hidden on request.</summary>
    public sealed partial class InputMethodManager : Java.Lang.Object
    {
        InputMethodManager() { }

        /// <summary>The view the keyboard types into, null when the keyboard is hidden.</summary>
        public View ServedView { get; private set; }

        /// <summary>
        /// Always succeeds and records the view, whether or not it has focus, while Android returns
        /// false for a view that is not the focused, served one.
        /// </summary>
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
    }
}
