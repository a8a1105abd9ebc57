/*
 * Shows a highlight as a teaser card: a background image, up to three text lines, and an action
 * button that navigates to a new JalreMexFragment. The highlight comes from the static Highlight
 * field rather than from the constructor, so it is shared by every instance and must be set before
 * the view is created.
 */
using System.Linq;

using Android.OS;
using Android.Views;
using Android.Widget;
using RestaurantApp;
using Unified.Droid.Extensions;

namespace PririFen.Droid.Code.Highlights.Fragments {
    public class HighlightFragment : Fragment {
        /// <summary>
        /// OnViewCreated dereferences this field directly, so a null value fails there.
        /// </summary>
        public static Cms Highlight;

        #region Component Hooks

        private ImageView BackgroundImageView => View.FindViewById<ImageView>(Resource.Id.highlight_background_image);

        private TextView TitleTextView => View.FindViewById<TextView>(Resource.Id.highlight_title);

        private TextView SubtitleTextView => View.FindViewById<TextView>(Resource.Id.highlight_subtitle);

        private TextView SummaryTextView => View.FindViewById<TextView>(Resource.Id.highlight_summary);

        private Button ActionButton => View.FindViewById<Button>(Resource.Id.highlight_action);

        #endregion

        #region Component Events

        private void ActionButtonClickEvent(object sender, System.EventArgs e) {
            RequestNavigationTo(new JalreMex.Fragments.JalreMexFragment());
        }

        #endregion

        #region Fragment Lifetime

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) {
            return inflater.Inflate(Resource.Layout.HighlightFragmentLayout, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState) {
            base.OnViewCreated(view, savedInstanceState);

            // Unsubscribing first keeps a single click handler if the view is recreated.
            ActionButton.Click -= ActionButtonClickEvent;
            ActionButton.Click += ActionButtonClickEvent;

            // Prefers the image with Ordem 2, falling back to the lowest Ordem. Example: Ordem {1,
            // 3} gives 1. Nothing is loaded when no URL is found.
            var imageUrl = Highlight.Images?.FirstOrDefault(query => query.Ordem == 2)?.Imagem ?? Highlight.Images?.OrderBy(query => query.Ordem).FirstOrDefault()?.Imagem;

            if(!string.IsNullOrWhiteSpace(imageUrl)) {
                BackgroundImageView.LoadImage(Activity, imageUrl, "c_fit");
            }

            // Each line is hidden (Gone) when it is null, blank or contains "#hide#". Titles are
            // never swapped here.
            var title1 = Highlight.Titulo ?? "";

            if(title1.Contains("#hide#")) {
                title1 = "";
            }

            TitleTextView.Text = title1;
            TitleTextView.Visibility = string.IsNullOrWhiteSpace(title1) ? ViewStates.Gone : ViewStates.Visible;

            var title2 = Highlight.Titulo2 ?? "";

            if(title2.Contains("#hide#")) {
                title2 = "";
            }

            SubtitleTextView.Text = title2;
            SubtitleTextView.Visibility = string.IsNullOrWhiteSpace(title2) ? ViewStates.Gone : ViewStates.Visible;

            var title3 = Highlight.Titulo3 ?? "";

            if(title3.Contains("#hide#")) {
                title3 = "";
            }

            SummaryTextView.Text = title3;
            SummaryTextView.Visibility = string.IsNullOrWhiteSpace(title3) ? ViewStates.Gone : ViewStates.Visible;
        }

        #endregion
    }
}
