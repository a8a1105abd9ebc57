/*
 * Shows one Cms highlight in full: it picks an image, fills the title, subtitle, summary and HTML
 * body, and offers a back button and a share button. Any text that is blank or carries the
 * "#hide#" marker is hidden. The highlight and an optional image height come in through the
 * constructor and are read in OnViewCreated, which also wires the handlers. NewsTitle is set while
 * the title is filled and is reused by the share handler to name the screenshot, so sharing relies
 * on OnViewCreated having run.
 */
using System.Linq;

using Android.Content;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using RestaurantApp;
using Unified.Droid.Extensions;
using Unified.Droid.Utils;
using IxroVex.Unified;

namespace PririFen.Droid.Code.Highlights.Fragments {
    public class HighlightDetailsFragment : Fragment {
        public Cms Highlight { get; private set; }

        /// <summary>
        /// Optional height written into the image's layout params in OnViewCreated; null keeps the
        /// layout's own height.
        /// </summary>
        public int? RequiredImageHeight { get; private set; }

        #region Component Hooks

        /// <summary>
        /// Each hook looks its view up again on every access, so hooks work only once a view has
        /// been created.
        /// </summary>
        private ImageButton BackButton => View.FindViewById<ImageButton>(Resource.Id.highlight_details_back);

        private ImageView ImageView => View.FindViewById<ImageView>(Resource.Id.highlight_details_image);

        private TextView TitleTextView => View.FindViewById<TextView>(Resource.Id.highlight_details_title);

        private TextView SubtitleTextView => View.FindViewById<TextView>(Resource.Id.highlight_details_subtitle);

        private TextView SummaryTextView => View.FindViewById<TextView>(Resource.Id.highlight_details_summary);

        private WebView ContentsWebView => View.FindViewById<WebView>(Resource.Id.highlight_details_content);

        private Button ShareButton => View.FindViewById<Button>(Resource.Id.highlight_details_share);

        #endregion

        /// <summary>
        /// Chosen main title, kept with any "#hide#" marker so the share handler can strip the
        /// marker when building the file name.
        /// </summary>
        private string NewsTitle { get; set; }

        public HighlightDetailsFragment(Cms highlight, int? requiredImageHeight = null) {
            Highlight = highlight;

            RequiredImageHeight = requiredImageHeight;
        }

        #region Component Events

        private void BackButtonClickEvent(object sender, System.EventArgs e) {
            RequestReturnNavigation();
        }

        private void ContentsViewTouchEvent(object sender, View.TouchEventArgs e) {
            // Consuming only Move events stops the WebView from handling drags, while taps and
            // other actions still reach it.
            e.Handled = e.Event.Action == MotionEventActions.Move;
        }

        private void ShareButtonClickEvent(object sender, System.EventArgs e) {
            // Example: title "Big #hide# Sale" becomes "Big__Sale". A null or marker-only title
            // becomes blank and falls back to "news".
            var fileName = NewsTitle?.Replace("#hide#", "").Replace(" ", "_") ?? "";

            if(string.IsNullOrWhiteSpace(fileName)) {
                fileName = "news";
            }

            // Appends the local time so that repeated shares produce different names.
            fileName += "_" + System.DateTime.Now.ToString("yyyy-MM-dd_HH:mm:ss");

            var screenshotPath = Utils.TakeScreenshot(Activity, ImageView, fileName);

            // A null path from TakeScreenshot is treated as failure; an error dialog is shown and
            // nothing is shared.
            if(screenshotPath == null) {
                var errorDialog = new AlertDialogError(Activity, GetString(Resource.String.error), GetString(Resource.String.dialog_error_message), null, null);

                errorDialog.Show();

                return;
            }

            var intent = new Intent(Intent.ActionSend).PutExtra(Intent.ExtraStream, screenshotPath).SetType("image/*");

            StartActivity(Intent.CreateChooser(intent, Resources.GetString(Resource.String.share)));
        }

        #endregion

        #region Fragment Lifetime

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) {
            return inflater.Inflate(Resource.Layout.HighlightDetailsFragmentLayout, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState) {
            base.OnViewCreated(view, savedInstanceState);

            // Removing the handler before adding it keeps a single subscription if the view is
            // created again for this instance.
            BackButton.Click -= BackButtonClickEvent;
            BackButton.Click += BackButtonClickEvent;

            ShareButton.Click -= ShareButtonClickEvent;
            ShareButton.Click += ShareButtonClickEvent;

            // Prefers the image with Ordem 1 and otherwise takes the lowest Ordem. Example: Ordem
            // {3, 2} gives 2. The result is null when Images is null or empty.
            var imageUrl = Highlight.Images?.FirstOrDefault(query => query.Ordem == 1)?.Imagem ?? Highlight.Images?.OrderBy(query => query.Ordem).FirstOrDefault()?.Imagem;

            if(!string.IsNullOrWhiteSpace(imageUrl)) {
                ImageView.LoadImage(Activity, imageUrl, "c_fit", true, null, null, true, Resource.Drawable.app_background);
            }

            // SwapTitles swaps which of Titulo and Titulo2 serves as the title and which as the
            // subtitle; null becomes "".
            NewsTitle = (DroidManager.Configuration.AppConfig.HighlightDetailsPageConfig.SwapTitles ? Highlight.Titulo2 : Highlight.Titulo) ?? "";

            // Unlike the other fields, a blank title without the marker stays Visible.
            if(NewsTitle.Contains("#hide#")) {
                TitleTextView.Text = "";
                TitleTextView.Visibility = ViewStates.Gone;
            } else {
                TitleTextView.Text = NewsTitle;
                TitleTextView.Visibility = ViewStates.Visible;
            }

            var title2 = (DroidManager.Configuration.AppConfig.HighlightDetailsPageConfig.SwapTitles ? Highlight.Titulo : Highlight.Titulo2) ?? "";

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

            var contents = Highlight.Texto ?? "";

            if(contents.Contains("#hide#")) {
                contents = "";
            }

            // The body is wrapped with the font script and stylesheet, URI-encoded, and loaded as
            // text/html.
            ContentsWebView.LoadData(Android.Net.Uri.Encode(UnifiedUtils.AddHtmlFontScript(contents, DroidManager.Configuration.AppConfig.StylesheetHref)), "text/html", null);
            ContentsWebView.HorizontalScrollBarEnabled = false;
            ContentsWebView.Settings.JavaScriptEnabled = true;
            ContentsWebView.Touch -= ContentsViewTouchEvent;
            ContentsWebView.Touch += ContentsViewTouchEvent;

            // The height override applies only when the image sits in a RelativeLayout; otherwise
            // it is ignored.
            if(RequiredImageHeight.HasValue && ImageView.LayoutParameters is RelativeLayout.LayoutParams layoutParams) {
                layoutParams.Height = RequiredImageHeight.Value;

                ImageView.LayoutParameters = layoutParams;
            }

            // The WebView is hidden when the body is empty or carried the marker.
            ContentsWebView.Visibility = string.IsNullOrWhiteSpace(contents) ? ViewStates.Gone : ViewStates.Visible;
        }

        #endregion
    }
}
