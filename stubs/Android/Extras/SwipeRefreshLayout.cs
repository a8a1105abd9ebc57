// Stand-in for AndroidX.SwipeRefreshLayout (Xamarin.AndroidX.SwipeRefreshLayout): the pull-to-refresh container; the
// device's `refresh ID` pulls it (Refreshing turns on and Refresh is raised), the app turns Refreshing off.
using System;
using Android.Content;
using Android.Util;
using Android.Views;

namespace AndroidX.SwipeRefreshLayout.Widget
{
    public partial class SwipeRefreshLayout : ViewGroup
    {
        public SwipeRefreshLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler Refresh;

        public bool Refreshing { get; set; }

        public void SetColorSchemeColors(params int[] colors) { }

        /// <summary>Device hook: the user pulls the list down. Nothing happens while a refresh is already shown.</summary>
        public bool Pull()
        {
            if (Refreshing)
            {
                return false;
            }
            Refreshing = true;
            Refresh?.Invoke(this, EventArgs.Empty);
            return true;
        }
    }
}
