// Stand-in for AndroidX.Fragment.App (FragmentManager, FragmentTransaction): transactions (add, replace, remove,
// hide, show) run after the current UI work (or at once with CommitNow/ExecutePendingTransactions); the back stack
// remembers them and popping reverses them. Custom animations are accepted (the fragment is asked for its animation).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Views;

namespace AndroidX.Fragment.App
{
    public partial class FragmentManager : Java.Lang.Object
    {
        public const int PopBackStackInclusive = 1;

        readonly FragmentActivity host;
        readonly Fragment parent;
        readonly List<Fragment> added = new List<Fragment>();
        readonly List<FragmentTransaction> backStack = new List<FragmentTransaction>();
        readonly List<Action> pending = new List<Action>();
        FragmentState state;
        bool scheduled;
        bool executing;
        int nextIndex;

        internal FragmentManager(FragmentActivity host, Fragment parent)
        {
            this.host = host;
            this.parent = parent;
            state = parent?.State ?? FragmentState.Initializing;
        }

        public partial interface IBackStackEntry
        {
            int Id { get; }
            string Name { get; }
        }

        internal Fragment ParentFragment => parent;

        internal bool IsAdded(Fragment fragment) => added.Contains(fragment);

        public IList<Fragment> Fragments => added.ToList();

        public int BackStackEntryCount => backStack.Count;

        public IBackStackEntry GetBackStackEntryAt(int index) => backStack[index];

        public event EventHandler BackStackChanged;

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        public Fragment FindFragmentByTag(string tag) =>
            added.LastOrDefault(f => f.Tag == tag) ?? backStack.SelectMany(t => t.Fragments).LastOrDefault(f => f.Tag == tag);

        public Fragment FindFragmentById(int id) => added.LastOrDefault(f => f.ContainerId == id);

        // ----- running transactions

        void Enqueue(Action action)
        {
            pending.Add(action);
            if (scheduled)
                return;
            scheduled = true;
            Looper.MainLooper.Post(() => ExecutePendingTransactions());
        }

        internal int Commit(FragmentTransaction transaction, bool now)
        {
            var index = transaction.AddedToBackStack ? nextIndex++ : -1;
            transaction.Index = index;
            if (now)
                Execute(transaction);
            else
                Enqueue(() => Execute(transaction));
            return index;
        }

        public bool ExecutePendingTransactions()
        {
            scheduled = false;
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
                    case FragmentTransaction.Cmd.Remove:
                        RemoveFragment(op.Fragment, transaction.AddedToBackStack, op.ExitAnim);
                        break;
                    case FragmentTransaction.Cmd.Hide:
                        SetHidden(op.Fragment, true);
                        break;
                    case FragmentTransaction.Cmd.Show:
                        SetHidden(op.Fragment, false);
                        break;
                }
            }
            if (transaction.AddedToBackStack)
            {
                backStack.Add(transaction);
                BackStackChanged?.Invoke(this, EventArgs.Empty);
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
                    case FragmentTransaction.Cmd.Remove:
                        AddFragment(op.Fragment, op.ContainerId, op.Fragment.Tag, op.PopEnterAnim);
                        break;
                    case FragmentTransaction.Cmd.Hide:
                        SetHidden(op.Fragment, false);
                        break;
                    case FragmentTransaction.Cmd.Show:
                        SetHidden(op.Fragment, true);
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
            fragment.IsRemoving = false;
            fragment.IsDestroyedInternal = false;
            added.Add(fragment);
            MoveToState(fragment, state, enterAnim);
        }

        void RemoveFragment(Fragment fragment, bool keepInstance, int exitAnim)
        {
            if (!added.Remove(fragment))
                return;
            fragment.IsRemoving = true;
            // as on Android, a fragment leaving with an exit animation keeps its activity until the animation has run
            if (!keepInstance && exitAnim != 0 && fragment.State > FragmentState.Created)
            {
                MoveToState(fragment, FragmentState.Created, exitAnim);
                Android.OS.Looper.MainLooper.Post(() =>
                {
                    if (!added.Contains(fragment) && fragment.State == FragmentState.Created)
                        MoveToState(fragment, FragmentState.Initializing, 0);
                });
                return;
            }
            MoveToState(fragment, keepInstance ? (FragmentState)Math.Min((int)state, (int)FragmentState.Created) : FragmentState.Initializing, exitAnim);
        }

        void SetHidden(Fragment fragment, bool hidden)
        {
            if (fragment.IsHidden == hidden)
                return;
            fragment.IsHidden = hidden;
            if (fragment.View != null)
                fragment.View.Visibility = hidden ? ViewStates.Gone : ViewStates.Visible;
            fragment.OnHiddenChanged(hidden);
        }

        /// <summary>The host (activity, or parent fragment) moved to a new state: every added fragment follows.</summary>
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
            var view = parent != null ? parent.View?.FindViewById(fragment.ContainerId) : host.FindViewById(fragment.ContainerId);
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
                        fragment.OnCreate(null);
                        fragment.State = FragmentState.Created;
                        fragment.ChildManagerIfAny?.DispatchState(FragmentState.Created);
                        break;
                    case FragmentState.Created:
                        var container = FindContainer(fragment);
                        var view = fragment.OnCreateView(fragment.LayoutInflater, container, null);
                        fragment.View = view;
                        if (view != null)
                        {
                            if (animation != 0)
                                fragment.OnCreateAnimation(0, true, animation);
                            if (fragment.IsHidden)
                                view.Visibility = ViewStates.Gone;
                            container?.AddView(view);
                            fragment.OnViewCreated(view, null);
                        }
                        fragment.OnActivityCreated(null);
                        if (view != null && fragment.SavedViewState != null)
                            view.RestoreHierarchyState(fragment.SavedViewState);
                        fragment.SavedViewState = null;
                        fragment.State = FragmentState.ViewCreated;
                        fragment.ChildManagerIfAny?.DispatchState(FragmentState.ViewCreated);
                        break;
                    case FragmentState.ViewCreated:
                        fragment.OnStart();
                        fragment.State = FragmentState.Started;
                        fragment.ChildManagerIfAny?.DispatchState(FragmentState.Started);
                        break;
                    case FragmentState.Started:
                        fragment.OnResume();
                        fragment.State = FragmentState.Resumed;
                        fragment.ChildManagerIfAny?.DispatchState(FragmentState.Resumed);
                        break;
                }
            }
            while (fragment.State > target)
            {
                switch (fragment.State)
                {
                    case FragmentState.Resumed:
                        fragment.ChildManagerIfAny?.DispatchState(FragmentState.Started);
                        fragment.OnPause();
                        fragment.State = FragmentState.Started;
                        break;
                    case FragmentState.Started:
                        fragment.ChildManagerIfAny?.DispatchState(FragmentState.ViewCreated);
                        fragment.OnStop();
                        fragment.State = FragmentState.ViewCreated;
                        break;
                    case FragmentState.ViewCreated:
                        fragment.ChildManagerIfAny?.DispatchState(FragmentState.Created);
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
                        fragment.ChildManagerIfAny?.DispatchState(FragmentState.Initializing);
                        fragment.OnDestroy();
                        fragment.OnDetach();
                        fragment.IsDestroyedInternal = true;
                        fragment.Host = null;
                        fragment.State = FragmentState.Initializing;
                        break;
                }
            }
        }

        // ----- the back stack

        public void PopBackStack() => Enqueue(() => Pop(null, 0));

        public void PopBackStack(string name, int flags) => Enqueue(() => Pop(name, flags));

        public bool PopBackStackImmediate()
        {
            ExecutePendingTransactions();
            return Pop(null, 0);
        }

        public bool PopBackStackImmediate(string name, int flags)
        {
            ExecutePendingTransactions();
            return Pop(name, flags);
        }

        /// <summary>Pops the top entry, or (with a name) every entry above the newest one of that name (and it too when inclusive).</summary>
        bool Pop(string name, int flags)
        {
            if (backStack.Count == 0)
                return false;
            var keep = backStack.Count - 1;
            if (name != null)
            {
                var index = backStack.FindLastIndex(t => t.Name == name);
                if (index < 0)
                    return false;
                keep = (flags & PopBackStackInclusive) != 0 ? index : index + 1;
            }
            if (keep >= backStack.Count)
                return false;
            while (backStack.Count > keep)
            {
                var top = backStack[backStack.Count - 1];
                backStack.RemoveAt(backStack.Count - 1);
                Reverse(top);
            }
            BackStackChanged?.Invoke(this, EventArgs.Empty);
            return true;
        }
    }

    public partial class FragmentTransaction : Java.Lang.Object, FragmentManager.IBackStackEntry
    {
        internal enum Cmd { Add, Replace, Remove, Hide, Show }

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
        internal IEnumerable<Fragment> Fragments => ops.Select(op => op.Fragment).Concat(ops.SelectMany(op => op.Removed));
        internal bool AddedToBackStack { get; private set; }
        internal int Index { get; set; } = -1;

        public int Id => Index;
        public string Name { get; private set; }
        public bool IsEmpty => ops.Count == 0;

        FragmentTransaction Add(Cmd command, Fragment fragment, int containerId, string tag)
        {
            ops.Add(new Op { Command = command, Fragment = fragment, ContainerId = containerId, Tag = tag, EnterAnim = enterAnim, ExitAnim = exitAnim, PopEnterAnim = popEnterAnim, PopExitAnim = popExitAnim });
            return this;
        }

        public FragmentTransaction Add(int containerViewId, Fragment fragment) => Add(Cmd.Add, fragment, containerViewId, null);
        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) => Add(Cmd.Add, fragment, containerViewId, tag);
        public FragmentTransaction Add(Fragment fragment, string tag) => Add(Cmd.Add, fragment, 0, tag);
        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Add(Cmd.Replace, fragment, containerViewId, null);
        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag) => Add(Cmd.Replace, fragment, containerViewId, tag);
        public FragmentTransaction Remove(Fragment fragment) => Add(Cmd.Remove, fragment, fragment.ContainerId, null);
        public FragmentTransaction Hide(Fragment fragment) => Add(Cmd.Hide, fragment, fragment.ContainerId, null);
        public FragmentTransaction Show(Fragment fragment) => Add(Cmd.Show, fragment, fragment.ContainerId, null);

        public FragmentTransaction SetCustomAnimations(int enter, int exit) => SetCustomAnimations(enter, exit, 0, 0);

        public FragmentTransaction SetCustomAnimations(int enter, int exit, int popEnter, int popExit)
        {
            enterAnim = enter;
            exitAnim = exit;
            popEnterAnim = popEnter;
            popExitAnim = popExit;
            return this;
        }

        public FragmentTransaction AddSharedElement(View sharedElement, string name) => this;
        public FragmentTransaction SetReorderingAllowed(bool reorderingAllowed) => this;

        public FragmentTransaction AddToBackStack(string name)
        {
            AddedToBackStack = true;
            Name = name;
            return this;
        }

        int CommitInternal(bool now)
        {
            if (committed)
                throw new InvalidOperationException("commit already called");
            committed = true;
            return manager.Commit(this, now);
        }

        public int Commit() => CommitInternal(false);
        public int CommitAllowingStateLoss() => CommitInternal(false);

        public void CommitNow()
        {
            if (AddedToBackStack)
                throw new InvalidOperationException("This transaction is already being added to the back stack");
            CommitInternal(true);
        }

        public void CommitNowAllowingStateLoss() => CommitNow();
    }
}
