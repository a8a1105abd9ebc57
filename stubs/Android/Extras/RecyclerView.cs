// Stand-in for AndroidX.RecyclerView (Xamarin.AndroidX.RecyclerView): a RecyclerView that binds every item of its adapter
// (no scrolling window: all items are children), view types, Notify* rebinding on the UI queue, LinearLayoutManager,
// item decorations, ItemTouchHelper (the device's swipe calls OnSwiped) and smooth scrolling to a position.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;

namespace AndroidX.RecyclerView.Widget
{
    public partial class RecyclerView : ViewGroup
    {
        public const int NoPosition = -1;

        private Adapter adapter;
        private LayoutManager layoutManager;
        private readonly ItemAnimator itemAnimator = new DefaultItemAnimator();
        private readonly List<ItemDecoration> decorations = new List<ItemDecoration>();
        internal readonly List<ItemTouchHelper> TouchHelpers = new List<ItemTouchHelper>();
        private readonly List<ViewHolder> holders = new List<ViewHolder>();
        private readonly HashSet<int> changedPositions = new HashSet<int>();
        private bool fullLayoutPending;
        private bool layoutPosted;

        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public void SetAdapter(Adapter adapter)
        {
            this.adapter?.Recyclers.Remove(this);
            this.adapter = adapter;
            adapter?.Recyclers.Add(this);
            foreach (var holder in holders)
            {
                holder.Position = NoPosition;
            }
            holders.Clear();
            RemoveAllViews();
            RequestItemsLayout(null);
        }

        public Adapter GetAdapter() => adapter;

        public void SetLayoutManager(LayoutManager layout)
        {
            layoutManager = layout;
            if (layout != null)
            {
                layout.Recycler = this;
            }
            RequestItemsLayout(null);
        }

        public LayoutManager GetLayoutManager() => layoutManager;

        public ItemAnimator GetItemAnimator() => itemAnimator;

        /// <summary>
        /// Decorations are only kept in the list; nothing here calls their OnDraw, while AndroidX
        /// calls it on each draw of the list.
        /// </summary>
        public void AddItemDecoration(ItemDecoration decor) => decorations.Add(decor);

        public void SmoothScrollToPosition(int position)
        {
            if (layoutManager != null)
            {
                // The position is taken at once with no animation, while AndroidX scrolls there
                // over time.
                layoutManager.FirstVisiblePosition = position;
            }
        }

        /// <summary>Device hook: the user swipes the item at an adapter position; attached ItemTouchHelpers call OnSwiped.</summary>
        public bool Swipe(int position)
        {
            if (position < 0 || position >= holders.Count)
            {
                return false;
            }
            var holder = holders[position];
            bool swiped = false;
            foreach (var helper in TouchHelpers.ToList())
            {
                int directions = helper.HelperCallback.GetSwipeDirs(this, holder);
                int direction = (directions & ItemTouchHelper.Left) != 0 ? ItemTouchHelper.Left : directions & ItemTouchHelper.Right;
                if (direction != 0)
                {
                    helper.HelperCallback.OnSwiped(holder, direction);
                    swiped = true;
                }
            }
            return swiped;
        }

        // null = everything (data set changed); otherwise one changed position
        internal void RequestItemsLayout(int? changedPosition)
        {
            if (changedPosition.HasValue)
            {
                changedPositions.Add(changedPosition.Value);
            }
            else
            {
                fullLayoutPending = true;
            }
            if (layoutPosted)
            {
                return;
            }
            layoutPosted = true;
            new Handler(Looper.MainLooper).Post(LayoutItems);
        }

        /// <summary>
        /// Removal takes effect at once and drops item changes not yet laid out, while AndroidX
        /// applies a removal in its next layout pass.
        /// </summary>
        internal void RemoveItem(int position)
        {
            if (position < 0 || position >= holders.Count)
            {
                RequestItemsLayout(null);
                return;
            }
            var removed = holders[position];
            holders.RemoveAt(position);
            removed.Position = NoPosition;
            RemoveView(removed.ItemView);
            for (int i = position; i < holders.Count; i++)
            {
                holders[i].Position = i;
            }
            changedPositions.Clear();
        }

        private void LayoutItems()
        {
            layoutPosted = false;
            if (adapter == null || layoutManager == null)
            {
                return;
            }
            if (fullLayoutPending || holders.Count != adapter.ItemCount)
            {
                fullLayoutPending = false;
                changedPositions.Clear();
                // holders are reused by view type, as the real recycler does
                var pool = holders.ToList();
                holders.Clear();
                RemoveAllViews();
                int count = adapter.ItemCount;
                // Every item is created, bound and added as a child, unlike AndroidX, which binds
                // only the items in view and rebinds holders as the list scrolls.
                for (int position = 0; position < count; position++)
                {
                    int viewType = adapter.GetItemViewType(position);
                    var holder = pool.FirstOrDefault(h => h.ItemViewType == viewType);
                    if (holder != null)
                    {
                        pool.Remove(holder);
                    }
                    else
                    {
                        holder = CreateHolder(viewType);
                    }
                    holder.Position = position;
                    holders.Add(holder);
                    adapter.OnBindViewHolder(holder, position);
                    AddView(holder.ItemView);
                }
                foreach (var unused in pool)
                {
                    unused.Position = NoPosition;
                }
                return;
            }
            foreach (int position in changedPositions.OrderBy(p => p).ToList())
            {
                if (position >= 0 && position < holders.Count)
                {
                    adapter.OnBindViewHolder(holders[position], position);
                }
            }
            changedPositions.Clear();
        }

        private ViewHolder CreateHolder(int viewType)
        {
            var holder = adapter.OnCreateViewHolder(this, viewType);
            holder.ItemViewType = viewType;
            // an item view built in code gets the recycler's layout params, as on the device
            var current = holder.ItemView.LayoutParameters;
            if (!(current is LayoutParams))
            {
                holder.ItemView.LayoutParameters = current == null ? GenerateDefaultLayoutParams() : new LayoutParams(current);
            }
            return holder;
        }

        // items inflated with this recycler as parent get RecyclerView.LayoutParams
        internal override ViewGroup.LayoutParams CreateLayoutParams(int width, int height, LayoutAttributes attributes) => new LayoutParams(width, height);

        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

        public abstract partial class Adapter : Java.Lang.Object
        {
            internal readonly List<RecyclerView> Recyclers = new List<RecyclerView>();

            public abstract int ItemCount { get; }
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public virtual int GetItemViewType(int position) => 0;

            public void NotifyDataSetChanged() => Recyclers.ForEach(recycler => recycler.RequestItemsLayout(null));
            public void NotifyItemChanged(int position) => Recyclers.ForEach(recycler => recycler.RequestItemsLayout(position));
            public void NotifyItemRemoved(int position) => Recyclers.ForEach(recycler => recycler.RemoveItem(position));
        }

        public abstract partial class ViewHolder : Java.Lang.Object
        {
            public ViewHolder(View itemView)
            {
                ItemView = itemView ?? throw new ArgumentNullException(nameof(itemView));
            }

            public View ItemView { get; set; }
            public int ItemViewType { get; internal set; }
            internal int Position { get; set; } = NoPosition;
            public int BindingAdapterPosition => Position;
        }

        public abstract partial class ItemDecoration : Java.Lang.Object
        {
            public virtual void OnDraw(Android.Graphics.Canvas c, RecyclerView parent, State state) { }
        }

        public abstract partial class LayoutManager : Java.Lang.Object
        {
            internal RecyclerView Recycler { get; set; }
            internal int FirstVisiblePosition { get; set; }

            public int ChildCount => Recycler?.ChildCount ?? 0;
            public int ItemCount => Recycler?.GetAdapter()?.ItemCount ?? 0;
            public View GetChildAt(int index) => Recycler?.GetChildAt(index);

            public void StartSmoothScroll(SmoothScroller smoothScroller)
            {
                // scrolling ends at once on the target
                if (smoothScroller.TargetPosition >= 0)
                {
                    FirstVisiblePosition = smoothScroller.TargetPosition;
                }
            }
        }

        /// <summary>Animations end at once here, so the animator never runs.</summary>
        public abstract partial class ItemAnimator : Java.Lang.Object
        {
            public bool IsRunning => false;
        }

        public abstract partial class SmoothScroller : Java.Lang.Object
        {
            public int TargetPosition { get; set; } = NoPosition;
        }

        public partial class State : Java.Lang.Object { }

        public new partial class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
        }
    }

    public partial class DefaultItemAnimator : RecyclerView.ItemAnimator { }

    public partial class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;

        public LinearLayoutManager(Context context) : this(context, Vertical, false) { }

        /// <summary>
        /// Orientation and reverseLayout are ignored, so items always stay in adapter order, unlike
        /// AndroidX's LinearLayoutManager.
        /// </summary>
        public LinearLayoutManager(Context context, int orientation, bool reverseLayout) { }

        // every item is laid out; the first visible one is where the last scroll ended
        public int FindFirstVisibleItemPosition() => ItemCount == 0 ? RecyclerView.NoPosition : Math.Min(FirstVisiblePosition, ItemCount - 1);
        public int FindFirstCompletelyVisibleItemPosition() => FindFirstVisibleItemPosition();
    }

    public partial class LinearSmoothScroller : RecyclerView.SmoothScroller
    {
        public const int SnapToStart = -1;
        public const int SnapToAnyOrNone = 0;

        public LinearSmoothScroller(Context context) { }
        protected LinearSmoothScroller(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }

        /// <summary>
        /// Nothing here reads this snap preference; on AndroidX it decides where the target item
        /// ends up in view after a smooth scroll.
        /// </summary>
        protected virtual int VerticalSnapPreference => SnapToAnyOrNone;
    }

    public partial class ItemTouchHelper : RecyclerView.ItemDecoration
    {
        public const int Left = 4;
        public const int Right = 8;

        internal Callback HelperCallback { get; }
        private RecyclerView attached;

        public ItemTouchHelper(Callback callback)
        {
            HelperCallback = callback;
        }

        public void AttachToRecyclerView(RecyclerView recyclerView)
        {
            attached?.TouchHelpers.Remove(this);
            attached = recyclerView;
            recyclerView?.TouchHelpers.Add(this);
        }

        public abstract partial class Callback : Java.Lang.Object
        {
            /// <summary>
            /// OnMove and OnChildDraw are never called here, as only swipes are played and nothing
            /// is drawn; the drag directions given to SimpleCallback are dropped too.
            /// </summary>
            public abstract bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target);
            public abstract void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction);
            public virtual void OnChildDraw(Android.Graphics.Canvas c, RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, float dX, float dY, int actionState, bool isCurrentlyActive) { }
            internal virtual int GetSwipeDirs(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder) => 0;
        }

        public abstract partial class SimpleCallback : Callback
        {
            private readonly int swipeDirs;

            public SimpleCallback(int dragDirs, int swipeDirs)
            {
                this.swipeDirs = swipeDirs;
            }

            internal override int GetSwipeDirs(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder) => swipeDirs;
        }
    }
}
