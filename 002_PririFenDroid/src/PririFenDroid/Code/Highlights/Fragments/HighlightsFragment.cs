/*
 * Shows a horizontally scrolling row of CMS highlight cards and opens a detail screen when a
 * card's button is tapped. When the view is created, the fragment reuses a list it already holds,
 * or loads one in the background and then builds a HighlightAdapter on the UI thread. The adapter
 * fills a HighlightViewHolder for each Cms item and tags the item's button with its Id. The click
 * handler then finds that Id in the same Highlights list to choose the item to show, so that list
 * is the state shared by loading, binding and clicking.
 */
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using FFImageLoading.Work;
using static PririFen.Droid.Code.Activity;
using RestaurantApp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Unified.Droid.Extensions;
using Unified.Droid.Utils;

namespace PririFen.Droid.Code.Highlights.Fragments
{
    public class HighlightsFragment : Fragment
    {
        /// <summary>
        /// This looks up the RecyclerView on every access, so it works only after OnCreateView has
        /// supplied a View.
        /// </summary>
        public RecyclerView ContentsView { get { return View.FindViewById<RecyclerView>(Resource.Id.highlights_container); } }
        RecyclerView.Adapter RecyclerViewAdapter { get; set; }

        /// <summary>
        /// The list stays on the fragment instance, so OnViewCreated can bind it again without
        /// fetching. It stays null if GetCMS returns null.
        /// </summary>
        private List<Cms> Highlights { get; set; }

        /// <summary>
        /// It turns the loader on, waits 300 ms, fetches off the UI thread, then binds the list and
        /// turns the loader off back on the UI thread.
        /// </summary>
        private async void LoadHighlightsAsync()
        {
            RunOnUIThread(() =>
            {
                LoadingComponent.ToggleLoading(true);
            });

            await Task.Delay(300);

            // The fetched order is reversed, so [A, B, C] is shown as C, B, A. A null result
            // leaves Highlights null, and the adapter then reports zero items.
            await Task.Run(() => Highlights = ((RestaurantApp.Manager)DroidManager.GetInstance()).LoyaltyManager.GetCMS(1)?.AsEnumerable().Reverse().ToList());

            RunOnUIThread(() =>
            {
                // ApplyHighlights touches views, so it must run inside the UI-thread callback and
                // not on the worker task.
                ApplyHighlights();

                LoadingComponent.ToggleLoading(false);
            });
        }
        /// <summary>
        /// Each call builds a fresh adapter over the current Highlights reference and a horizontal,
        /// non-reversed LinearLayoutManager.
        /// </summary>
        void ApplyHighlights()
        {
            RecyclerViewAdapter = new HighlightAdapter(Activity, ActionButtonClickEvent)
            {
                Highlights = Highlights
            };

            ContentsView.SetLayoutManager(new LinearLayoutManager(Context, LinearLayoutManager.Horizontal, false));
            ContentsView.SetAdapter(RecyclerViewAdapter);
        }
        /// <summary>
        /// The item is matched by the Id stored in the button's Tag during binding, not by adapter
        /// position. The handler returns if no item has that Id.
        /// </summary>
        void ActionButtonClickEvent(object sender, EventArgs e)
        {
            Button button = sender as Button;

            int index = (int)button.Tag;

            Cms caseToDisplay = Highlights.FirstOrDefault(query => query.Id == index);

            if (caseToDisplay == null)
                return;

            // The list's current height is passed along to the detail fragment.
            RequestNavigationTo(new HighlightDetailsFragment(caseToDisplay, ContentsView.Height), null, true, TransitionAnimation.SlideBottom);
        }
        
        class HighlightAdapter : RecyclerView.Adapter
        {
            public List<Cms> Highlights { get; set; }
            Android.App.Activity Activity { get; set; }

            private event EventHandler HightlightButtonClick;

            public HighlightAdapter(Android.App.Activity activity, EventHandler prizeButtonClick)
            {
                Activity = activity;
                HightlightButtonClick += prizeButtonClick;
            }
            /// <summary>
            /// A null list counts as empty.
            /// </summary>
            public override int ItemCount => Highlights?.Count ?? 0;

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                Cms highlight = Highlights?.ElementAtOrDefault(position);

                HighlightViewHolder PViewHolder = (HighlightViewHolder)holder;
                // The image with Ordem 0 wins. Otherwise the image with the lowest Ordem is used,
                // so Ordem values {5, 2} select the one with 2.
                var image = highlight.Images?.FirstOrDefault(query => query.Ordem == 0)?.Imagem;
                if (image == null)
                    image = highlight.Images?.OrderBy(query => query.Ordem).FirstOrDefault()?.Imagem;

                if (!String.IsNullOrWhiteSpace(image))
                {
                    PViewHolder.HighlightImage.LoadImage(Activity, image, "c_fit", true, transformation: new ImageViewExtension.RoundedTransformation());
                }
                var title1 = highlight.Titulo ?? "";
                // Any "#hide#" marker clears the value used to decide visibility. The view's text
                // is still set from the raw field, but the view is then Gone.
                if (title1.Contains("#hide#")) title1 = "";

                PViewHolder.titleTextView.Visibility = String.IsNullOrWhiteSpace(title1)?ViewStates.Gone : ViewStates.Visible;
                PViewHolder.titleTextView.Text = highlight?.Titulo;

                var title2 = highlight.Titulo2 ?? "";
                if (title2.Contains("#hide#")) title2 = "";

                var title3 = highlight.Titulo3 ?? "";


                PViewHolder.subtitleTextView.Visibility = String.IsNullOrWhiteSpace(title2) ? ViewStates.Gone : ViewStates.Visible;
                PViewHolder.subtitleTextView.Text = highlight?.Titulo2;


                if (title3.Contains("#hide#")) title3 = "";

                
                PViewHolder.summaryTextView.Visibility = String.IsNullOrWhiteSpace(title3) ? ViewStates.Gone : ViewStates.Visible;
                PViewHolder.summaryTextView.Text = highlight?.Titulo3;

                // Texto is not displayed here. Whether it is blank or contains the marker only
                // decides whether the button shows.
                var textDesc = highlight.Texto ?? "";
                if (textDesc.Contains("#hide#")) textDesc = "";


                PViewHolder.actionButton.Text = Activity.GetString(Resource.String.highlights_know_more);
                PViewHolder.actionButton.Tag = highlight.Id;
                // Removing the handler before adding it keeps a single subscription on a recycled
                // holder. Without the removal, every rebind would add another handler and one tap
                // would navigate several times.
                PViewHolder.actionButton.Click -= HightlightButtonClick;
                PViewHolder.actionButton.Click += HightlightButtonClick;

                // Invisible rather than Gone keeps the button's space, so cards keep the same
                // layout.
                PViewHolder.actionButton.Visibility = String.IsNullOrWhiteSpace(textDesc) ? ViewStates.Invisible : ViewStates.Visible;

                // The ScreenUtils.GetPixels(25) result becomes the right margin that separates
                // neighbouring cards.
                var padding = Convert.ToInt32(ScreenUtils.GetPixels(25));
                PViewHolder.HighlightRelativeLayout.SetBackgroundResource(Resource.Drawable.rectangle_rounded_white);
                PViewHolder.HighlightRelativeLayout.Elevation = (float)ScreenUtils.GetPixels(5);
                (PViewHolder.HighlightRelativeLayout.LayoutParameters as RecyclerView.LayoutParams).RightMargin = padding;

            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                // attachToRoot is false because RecyclerView attaches item views itself.
                return new HighlightViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.HighlightFragmentLayout, parent, false));
            }
        }
        /// <summary>
        /// It looks up each child view once per inflated item, so binding does not search the
        /// layout again.
        /// </summary>
        private class HighlightViewHolder : RecyclerView.ViewHolder
        {
            public ImageView HighlightImage { get; set; }
            public TextView titleTextView { get; set; }
            public TextView subtitleTextView { get; set; }
            public TextView summaryTextView { get; set; }
            public Button actionButton { get; set; }

            public RelativeLayout HighlightRelativeLayout { get; set; }


            public HighlightViewHolder(View itemView) : base(itemView)
            {
                HighlightImage = itemView.FindViewById<ImageView>(Resource.Id.highlight_background_image);
                titleTextView = itemView.FindViewById<TextView>(Resource.Id.highlight_title);
                subtitleTextView = itemView.FindViewById<TextView>(Resource.Id.highlight_subtitle);
                summaryTextView = itemView.FindViewById<TextView>(Resource.Id.highlight_summary);
                actionButton = itemView.FindViewById<Button>(Resource.Id.highlight_action);
                HighlightRelativeLayout = itemView.FindViewById<RelativeLayout>(Resource.Id.Root);
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.HighlightsFragmentLayout, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            HookHeaderComponent(GetString(Resource.String.news), false, false);

            // This is true only for a non-null, non-empty list. A null or empty list triggers a
            // new load.
            if (Highlights?.Any() == true)
                ApplyHighlights();
            else
                LoadHighlightsAsync();
        }
    }
}
