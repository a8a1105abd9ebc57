// Stand-in for AndroidX.Fragment.App (Fragment, FragmentActivity): fragments follow their manager's state through the
// full lifecycle (attach, create, create view, view created, start, resume, and back down) as the activity does.
using System;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;

namespace AndroidX.Fragment.App
{
    enum FragmentState
    {
        Initializing = 0,
        Created = 1,
        ViewCreated = 2,
        Started = 3,
        Resumed = 4,
    }

    public partial class FragmentActivity : AndroidX.Activity.ComponentActivity
    {
        FragmentManager fragments;

        public FragmentActivity() { }

        public FragmentManager SupportFragmentManager => fragments ??= new FragmentManager(this);

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SupportFragmentManager.DispatchState(FragmentState.Created);
        }

        protected override void OnStart()
        {
            base.OnStart();
            SupportFragmentManager.DispatchState(FragmentState.ViewCreated);
            SupportFragmentManager.DispatchState(FragmentState.Started);
        }

        protected override void OnPostResume()
        {
            base.OnPostResume();
            SupportFragmentManager.DispatchState(FragmentState.Resumed);
        }

        protected override void OnPause()
        {
            SupportFragmentManager.DispatchState(FragmentState.Started);
            base.OnPause();
        }

        protected override void OnStop()
        {
            base.OnStop();
            SupportFragmentManager.DispatchState(FragmentState.ViewCreated);
        }

        protected override void OnDestroy()
        {
            SupportFragmentManager.DispatchState(FragmentState.Initializing);
            base.OnDestroy();
        }

        /// <summary>With no back callback enabled, the back key pops the fragment back stack, else finishes.</summary>
        internal override void DefaultBackPressed()
        {
            if (!SupportFragmentManager.PopBackStackImmediate())
                base.DefaultBackPressed();
        }
    }

    public partial class Fragment : Java.Lang.Object, AndroidX.Lifecycle.ILifecycleOwner
    {
        public Fragment() { }

        internal FragmentState State { get; set; }
        internal FragmentActivity Host { get; set; }
        internal int ContainerId { get; set; }
        internal bool IsStartedInternal => State >= FragmentState.Started;
        internal bool IsDestroyedInternal { get; set; }
        /// <summary>The state of its views while the fragment is on the back stack without them.</summary>
        internal System.Collections.Generic.Dictionary<string, object> SavedViewState { get; set; }

        public FragmentActivity Activity => Host;
        public Context Context => Host;
        public View View { get; internal set; }
        public string Tag { get; internal set; }
        public FragmentManager ParentFragmentManager { get; internal set; }

        public bool IsAdded => Host != null && ParentFragmentManager?.IsAdded(this) == true;
        public bool IsVisible => IsAdded && View != null && View.IsAttachedToWindow && View.Visibility == ViewStates.Visible;

        public Java.Lang.Object ExitTransition { get; set; }
        public Java.Lang.Object ReturnTransition { get; set; }
        public Java.Lang.Object SharedElementEnterTransition { get; set; }
        public Java.Lang.Object SharedElementReturnTransition { get; set; }

        /// <summary>
        /// Throws InvalidOperationException here, whereas the library throws
        /// Java.Lang.IllegalStateException.
        /// </summary>
        public FragmentActivity RequireActivity() => Host ?? throw new InvalidOperationException($"Fragment {this} not attached to an activity.");
        public Context RequireContext() => Host ?? throw new InvalidOperationException($"Fragment {this} not attached to a context.");

        public Resources Resources => RequireContext().Resources;
        public LayoutInflater LayoutInflater => LayoutInflater.From(RequireContext());

        public string GetString(int resId) => Resources.GetString(resId);

        public void StartActivity(Intent intent) => RequireActivity().StartActivity(intent);

        /// <summary>
        /// Both are empty here, so the enter transition is never delayed, whereas the library holds
        /// it back until StartPostponedEnterTransition is called.
        /// </summary>
        public void PostponeEnterTransition() { }
        public void StartPostponedEnterTransition() { }

        // ----- lifecycle (the app overrides these and calls the base)

        public virtual void OnAttach(Context context) { }
        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
        public virtual void OnActivityCreated(Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroyView() { }
        public virtual void OnDestroy() { }
        public virtual void OnDetach() { }
        public virtual Android.Views.Animations.Animation OnCreateAnimation(int transit, bool enter, int nextAnim) => null;

        public override string ToString() => $"{GetType().Name}{{{(Tag != null ? " tag=" + Tag : "")}{(ContainerId != 0 ? $" id=0x{ContainerId:x}" : "")} }}";
    }
}
