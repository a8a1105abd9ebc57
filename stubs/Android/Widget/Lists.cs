// Stand-in for Mono.Android (Android.Widget: adapters, AdapterView, ListView, Spinner): lists show a view per
// adapter item; a spinner shows its selected item and, when tapped, a dialog listing the items.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Host;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public partial interface IAdapter
    {
        int Count { get; }
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public partial interface ISpinnerAdapter : IAdapter { }

    public abstract partial class BaseAdapter : Java.Lang.Object, ISpinnerAdapter
    {
        public abstract int Count { get; }
        public abstract View GetView(int position, View convertView, ViewGroup parent);
    }

    /// <summary>Shows each item's text in a TextView (of the given app layout, or a plain one for framework layouts).</summary>
    public partial class ArrayAdapter : BaseAdapter
    {
        readonly Context context;
        readonly int resource;
        readonly List<object> items;

        public ArrayAdapter(Context context, int resource, System.Collections.IList objects)
        {
            this.context = context;
            this.resource = resource;
            // The items are copied, so later changes to the caller's list never show. Android's
            // ArrayAdapter keeps the list it was given.
            items = objects.Cast<object>().ToList();
        }

        public override int Count => items.Count;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var text = convertView as TextView;
            if (text == null)
            {
                // If an app layout's root is not a TextView, this gives null and falls back to a
                // plain TextView. Android's ArrayAdapter throws IllegalStateException instead.
                text = AppHost.Resources.TryGetName(resource, out var type, out _) && type == "layout"
                    ? LayoutInflater.From(context).Inflate(resource, parent, false) as TextView
                    : null;
                // a framework item layout (simple_spinner_item) is a TextView android:id/text1
                text ??= new TextView(context) { Id = Android.Resource.Id.Text1 };
            }
            text.Text = items[position]?.ToString();
            return text;
        }
    }

    public partial class ArrayAdapter<T> : ArrayAdapter
    {
        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) : base(context, textViewResourceId, objects.ToList()) { }
    }

    public abstract partial class AdapterView : ViewGroup
    {
        IAdapter adapter;

        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public const int InvalidPosition = -1;

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        public partial class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(int position) { Position = position; }

            public int Position { get; }
        }

        internal IAdapter AdapterInternal
        {
            get => adapter;
            set
            {
                adapter = value;
                Refresh();
            }
        }

        public int Count => adapter?.Count ?? 0;
        public int SelectedItemPosition { get; private set; } = InvalidPosition;

        public virtual void SetSelection(int position)
        {
            if (position < 0 || position >= Count || position == SelectedItemPosition)
                return;
            SelectedItemPosition = position;
            Refresh();
            // as on Android, the listener hears of the selection after the current UI work (also of the first one)
            Android.OS.Looper.MainLooper.Post(() => ItemSelected?.Invoke(this, new ItemSelectedEventArgs(position)));
        }

        /// <summary>Rebuilds the item views from the adapter.</summary>
        internal abstract void Refresh();
    }

    public abstract partial class AbsListView : AdapterView
    {
        protected AbsListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        internal override bool StacksVertically => true;

        /// <summary>
        /// The body is empty, so nothing scrolls. Android's list scrolls until the item sits offset
        /// pixels below the top.
        /// </summary>
        public void SmoothScrollToPositionFromTop(int position, int offset) { }
    }

    /// <summary>Shows a view for every item of its adapter.</summary>
    public partial class ListView : AbsListView
    {
        public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        internal override void Refresh()
        {
            RemoveAllViews();
            for (var position = 0; position < Count; position++)
            {
                // Every item gets a new view (no convertView), and all items are added. Android's
                // ListView creates only the visible rows and recycles them.
                var item = AdapterInternal.GetView(position, null, this);
                AddView(item);
            }
        }
    }

    /// <summary>Shows its selected item; a tap opens a dialog listing the items, and choosing one selects it.</summary>
    public partial class Spinner : AdapterView
    {
        public Spinner(Context context, IAttributeSet attrs) : base(context, attrs) { Clickable = true; }

        public ISpinnerAdapter Adapter
        {
            get => (ISpinnerAdapter)AdapterInternal;
            set
            {
                AdapterInternal = value;
                if (Count > 0 && SelectedItemPosition == InvalidPosition)
                    SetSelection(0);
            }
        }

        internal override void Refresh()
        {
            RemoveAllViews();
            if (SelectedItemPosition >= 0 && SelectedItemPosition < Count)
                AddView(AdapterInternal.GetView(SelectedItemPosition, null, this));
        }

        public override bool PerformClick()
        {
            if (Count == 0)
                return base.PerformClick();
            var dialog = new Android.App.Dialog(Context);
            var list = new LinearLayout(Context) { Orientation = Orientation.Vertical };
            for (var position = 0; position < Count; position++)
            {
                var index = position;
                // Dialog rows come from GetView, where Android's spinner uses the adapter's
                // drop-down view.
                var item = AdapterInternal.GetView(position, null, list);
                item.Clickable = true;
                item.Click += (sender, e) =>
                {
                    dialog.Dismiss();
                    SetSelection(index);
                };
                list.AddView(item);
            }
            dialog.SetContentView(list);
            dialog.Show();
            return true;
        }
    }
}
