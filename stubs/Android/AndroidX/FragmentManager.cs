// Stand-in for AndroidX.Fragment.App (FragmentManager, FragmentTransaction): transactions (add, replace) run after the
// current UI work (or at once with ExecutePendingTransactions); the back stack remembers them and popping reverses
// them. Custom animations are accepted (the fragment is asked for its animation).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Views;

namespace AndroidX.Fragment.App
{
    public partial class FragmentManager : Java.Lang.Object
    {
        readonly FragmentActivity host;
        readonly List<Fragment> added = new List<Fragment>();
        readonly List<FragmentTransaction> backStack = new List<FragmentTransaction>();
        readonly List<Action> pending = new List<Action>();
        FragmentState state;
        bool scheduled;
        bool executing;
        int nextIndex;

        internal FragmentManager(FragmentActivity host)
        {
            this.host = host;
            state = FragmentState.Initializing;
        }

        internal bool IsAdded(Fragment fragment) => added.Contains(fragment);

        public IList<Fragment> Fragments => added.ToList();

        public int BackStackEntryCount => backStack.Count;

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        // ----- running transactions

        void Enqueue(Action action)
        {
            pending.Add(action);
            if (scheduled)
                return;
            scheduled = true;
            Looper.MainLooper.Post(() => ExecutePendingTransactions());
        }

        /// <summary>
        /// There is no saved-state check here, so a commit is always queued, whereas the library
        /// throws when commit follows onSaveInstanceState.
        /// </summary>
        internal int Commit(FragmentTransaction transaction)
        {
            var index = transaction.AddedToBackStack ? nextIndex++ : -1;
            Enqueue(() => Execute(transaction));
            return index;
        }

        public bool ExecutePendingTransactions()
        {
            scheduled = false;
            // A call made while transactions are already running returns false here, whereas the
            // library throws IllegalStateException.
            if (executing)
                return false;
            var any = pending.Count > 0;
            executing = true;
            try
            {
                while (pending.Count > 0)
                {
                    var next = pending[0];
                    pending.RemoveAt(0);
                    next();
                }
            }
            finally
            {
                executing = false;
            }
            return any;
        }

        void Execute(FragmentTransaction transaction)
        {
            foreach (var op in transaction.Ops)
            {
                switch (op.Command)
                {
                    case FragmentTransaction.Cmd.Add:
                        AddFragment(op.Fragment, op.ContainerId, op.Tag, op.EnterAnim);
                        break;
                    case FragmentTransaction.Cmd.Replace:
                        foreach (var old in added.Where(f => f.ContainerId == op.ContainerId && f != op.Fragment).ToList())
                        {
                            op.Removed.Add(old);
                            RemoveFragment(old, transaction.AddedToBackStack, op.ExitAnim);
                        }
                        AddFragment(op.Fragment, op.ContainerId, op.Tag, op.EnterAnim);
                        break;
                }
            }
            if (transaction.AddedToBackStack)
            {
                backStack.Add(transaction);
            }
        }

        void Reverse(FragmentTransaction transaction)
        {
            foreach (var op in Enumerable.Reverse(transaction.Ops))
            {
                switch (op.Command)
                {
                    case FragmentTransaction.Cmd.Add:
                        RemoveFragment(op.Fragment, false, op.PopExitAnim);
                        break;
                    case FragmentTransaction.Cmd.Replace:
                        RemoveFragment(op.Fragment, false, op.PopExitAnim);
                        foreach (var old in op.Removed)
                            AddFragment(old, old.ContainerId, old.Tag, op.PopEnterAnim);
                        op.Removed.Clear();
                        break;
                }
            }
        }

        void AddFragment(Fragment fragment, int containerId, string tag, int enterAnim)
        {
            if (added.Contains(fragment))
                throw new InvalidOperationException($"Fragment already added: {fragment}");
            if (fragment.ParentFragmentManager != null && fragment.ParentFragmentManager != this && fragment.State != FragmentState.Initializing)
                throw new InvalidOperationException($"Fragment {fragment} is already in another FragmentManager.");
            fragment.ParentFragmentManager = this;
            fragment.ContainerId = containerId;
            fragment.Tag ??= tag;
            fragment.IsDestroyedInternal = false;
            added.Add(fragment);
            MoveToState(fragment, state, enterAnim);
        }

        void RemoveFragment(Fragment fragment, bool keepInstance, int exitAnim)
        {
            if (!added.Remove(fragment))
                return;
            // as on Android, a fragment leaving with an exit animation keeps its activity until the animation has run
            if (!keepInstance && exitAnim != 0 && fragment.State > FragmentState.Created)
            {
                MoveToState(fragment, FragmentState.Created, exitAnim);
                // No animation is played, so the fragment is destroyed on the next main-loop turn
                // whatever the animation's length, whereas the library waits for the animation to
                // end.
                Android.OS.Looper.MainLooper.Post(() =>
                {
                    if (!added.Contains(fragment) && fragment.State == FragmentState.Created)
                        MoveToState(fragment, FragmentState.Initializing, 0);
                });
                return;
            }
            MoveToState(fragment, keepInstance ? (FragmentState)Math.Min((int)state, (int)FragmentState.Created) : FragmentState.Initializing, exitAnim);
        }

        /// <summary>The host activity moved to a new state: every added fragment follows.</summary>
        internal void DispatchState(FragmentState newState)
        {
            state = newState;
            if (newState >= FragmentState.ViewCreated)
                ExecutePendingTransactions();
            foreach (var fragment in added.ToList())
                MoveToState(fragment, newState, 0);
            if (newState == FragmentState.Initializing)
            {
                foreach (var fragment in backStack.SelectMany(t => t.Ops).SelectMany(op => op.Removed).ToList())
                    MoveToState(fragment, FragmentState.Initializing, 0);
            }
        }

        ViewGroup FindContainer(Fragment fragment)
        {
            if (fragment.ContainerId == 0)
                return null;
            var view = host.FindViewById(fragment.ContainerId);
            if (view is ViewGroup container)
                return container;
            var name = Android.Host.AppHost.Resources.GetName(fragment.ContainerId) ?? "unknown";
            throw new ArgumentException($"No view found for id 0x{fragment.ContainerId:x} ({name}) for fragment {fragment}");
        }

        void MoveToState(Fragment fragment, FragmentState target, int animation)
        {
            while (fragment.State < target)
            {
                switch (fragment.State)
                {
                    case FragmentState.Initializing:
                        fragment.Host = host;
                        fragment.OnAttach(host);
                        // Saved instance state is always null, so a fragment never gets a Bundle
                        // back after the activity is recreated, unlike in the library.
                        fragment.OnCreate(null);
                        fragment.State = FragmentState.Created;
                        break;
                    case FragmentState.Created:
                        var container = FindContainer(fragment);
                        var view = fragment.OnCreateView(fragment.LayoutInflater, container, null);
                        fragment.View = view;
                        if (view != null)
                        {
                            if (animation != 0)
                                fragment.OnCreateAnimation(0, true, animation);
                            container?.AddView(view);
                            fragment.OnViewCreated(view, null);
                        }
                        fragment.OnActivityCreated(null);
                        if (view != null && fragment.SavedViewState != null)
                            view.RestoreHierarchyState(fragment.SavedViewState);
                        fragment.SavedViewState = null;
                        fragment.State = FragmentState.ViewCreated;
                        break;
                    case FragmentState.ViewCreated:
                        fragment.OnStart();
                        fragment.State = FragmentState.Started;
                        break;
                    case FragmentState.Started:
                        fragment.OnResume();
                        fragment.State = FragmentState.Resumed;
                        break;
                }
            }
            while (fragment.State > target)
            {
                switch (fragment.State)
                {
                    case FragmentState.Resumed:
                        fragment.OnPause();
                        fragment.State = FragmentState.Started;
                        break;
                    case FragmentState.Started:
                        fragment.OnStop();
                        fragment.State = FragmentState.ViewCreated;
                        break;
                    case FragmentState.ViewCreated:
                        if (fragment.View != null && animation != 0)
                            fragment.OnCreateAnimation(0, false, animation);
                        if (fragment.View != null && target == FragmentState.Created)
                        {
                            fragment.SavedViewState = new Dictionary<string, object>();
                            fragment.View.SaveHierarchyState(fragment.SavedViewState);
                        }
                        fragment.OnDestroyView();
                        if (fragment.View?.Parent is ViewGroup parentGroup)
                            parentGroup.RemoveView(fragment.View);
                        fragment.View = null;
                        fragment.State = FragmentState.Created;
                        break;
                    case FragmentState.Created:
                        fragment.OnDestroy();
                        fragment.OnDetach();
                        fragment.IsDestroyedInternal = true;
                        fragment.Host = null;
                        fragment.State = FragmentState.Initializing;
                        break;
                }
            }
        }

        public bool PopBackStackImmediate()
        {
            ExecutePendingTransactions();
            return Pop();
        }

        /// <summary>Pops the top entry.</summary>
        bool Pop()
        {
            if (backStack.Count == 0)
                return false;
            var top = backStack[backStack.Count - 1];
            backStack.RemoveAt(backStack.Count - 1);
            Reverse(top);
            return true;
        }
    }

    public partial class FragmentTransaction : Java.Lang.Object
    {
        internal enum Cmd { Add, Replace }

        internal sealed class Op
        {
            public Cmd Command;
            public Fragment Fragment;
            public int ContainerId;
            public string Tag;
            public int EnterAnim, ExitAnim, PopEnterAnim, PopExitAnim;
            public readonly List<Fragment> Removed = new List<Fragment>();
        }

        readonly FragmentManager manager;
        readonly List<Op> ops = new List<Op>();
        int enterAnim, exitAnim, popEnterAnim, popExitAnim;
        bool committed;

        internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }

        internal IReadOnlyList<Op> Ops => ops;
        internal bool AddedToBackStack { get; private set; }

        FragmentTransaction Add(Cmd command, Fragment fragment, int containerId, string tag)
        {
            ops.Add(new Op { Command = command, Fragment = fragment, ContainerId = containerId, Tag = tag, EnterAnim = enterAnim, ExitAnim = exitAnim, PopEnterAnim = popEnterAnim, PopExitAnim = popExitAnim });
            return this;
        }

        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) => Add(Cmd.Add, fragment, containerViewId, tag);
        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag) => Add(Cmd.Replace, fragment, containerViewId, tag);

        public FragmentTransaction SetCustomAnimations(int enter, int exit) => SetCustomAnimations(enter, exit, 0, 0);

        public FragmentTransaction SetCustomAnimations(int enter, int exit, int popEnter, int popExit)
        {
            enterAnim = enter;
            exitAnim = exit;
            popEnterAnim = popEnter;
            popExitAnim = popExit;
            return this;
        }

        /// <summary>
        /// Shared elements are ignored here, so no shared element transition runs, unlike in the
        /// library.
        /// </summary>
        public FragmentTransaction AddSharedElement(View sharedElement, string name) => this;

        public FragmentTransaction AddToBackStack(string name)
        {
            AddedToBackStack = true;
            return this;
        }

        public int Commit()
        {
            if (committed)
                throw new InvalidOperationException("commit already called");
            committed = true;
            return manager.Commit(this);
        }
    }
}
