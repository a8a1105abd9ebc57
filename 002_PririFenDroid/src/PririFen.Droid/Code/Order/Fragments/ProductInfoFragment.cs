/*
 * Shows one product's name, description and first image, plus a web page with its nutritional
 * details. A nested WebViewClient turns page-finished and PDF-link callbacks into events. The
 * fragment subscribes to those events before loading the page, so the loading indicator it
 * switches on in OnViewCreated is switched off when the page finishes. Links ending in ".pdf" open
 * in an app picked by the user instead of inside the web view.
 */
using System;
using System.Linq;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Webkit;
using Android.Content;
using FFImageLoading;
using Android.Runtime;
using RestaurantApp;
using Android.Graphics;
using RestaurantApp.Model;
using Android.Content.Res;
using Unified.Droid.Utils;
using Unified.Droid.Extensions;
using Android.Graphics.Drawables;

namespace PririFen.Droid.Code.Order.Fragments
{
    public class ProductInfoFragment : Fragment
    {
        private SectionProductObject Product;

        /// <summary>
        /// Each of these properties searches the inflated layout on every access, so they only work
        /// once OnCreateView has returned a view.
        /// </summary>
        private ImageView ImageView => View.FindViewById<ImageView>(Resource.Id.product_info_image);

        private TextView NameTextView => View.FindViewById<TextView>(Resource.Id.product_info_name);

        private TextView DescriptionTextView => View.FindViewById<TextView>(Resource.Id.product_info_description);

        private WebView DetailWebView => View.FindViewById<WebView>(Resource.Id.product_info_detail);

        private ImageButton BackButton => View.FindViewById<ImageButton>(Resource.Id.product_info_back);

        /// <summary>
        /// Relays two WebView callbacks as events so the fragment can react without putting its
        /// logic inside the client.
        /// </summary>
        private class DetailWebViewClient : WebViewClient
        {
            public event EventHandler PageFinished;
            public event EventHandler<Android.Net.Uri> PDFRequested;

            public override void OnPageFinished(WebView view, string url)
            {
                base.OnPageFinished(view, url);
                PageFinished?.Invoke(this, EventArgs.Empty);
            }

            public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
            {
                // The match is case-sensitive and looks only at the last path segment. A URL with
                // no path gives null, which compares as not true and falls through to default
                // loading. Returning true stops the WebView from loading the link itself.
                if (request.Url.LastPathSegment?.EndsWith(".pdf") == true)
                {
                    PDFRequested?.Invoke(this, request.Url);
                    return true;
                }
                return base.ShouldOverrideUrlLoading(view, request);
            }
        }

        public ProductInfoFragment(SectionProductObject product)
        {
            Product = product;
        }

        private void BackButtonClickEvent(object sender, EventArgs e)
        {
            RequestReturnNavigation(false);
        }

        private void DetailWebViewClientPageFinishedEvent(object sender, EventArgs e)
        {
            // Clears the loading state set in OnViewCreated; the call is sent to the UI thread.
            RunOnUIThread(() => { LoadingComponent.ToggleLoading(false); });
        }

        private void DetailWebViewClientPDFRequestedEvent(object sender, Android.Net.Uri uri)
        {
            // The chooser lets the user pick any installed app that can view the PDF URI, with the
            // download_file string as its title.
            Intent intent = Intent.CreateChooser(new Intent(Intent.ActionView, uri), GetString(Resource.String.download_file));
            StartActivity(intent);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.ProductInfoFragmentLayout, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            LoadingComponent.ToggleLoading(true);

            // Removing before adding keeps a single subscription if OnViewCreated runs again for
            // the same button.
            BackButton.Click -= BackButtonClickEvent;
            BackButton.Click += BackButtonClickEvent;

            NameTextView.Text = Product.productTranslation.Name;
            DescriptionTextView.Text = Product.productTranslation.Description;

            // Takes the first image path, or null when images is null or empty.
            ImageView.LoadImage(Activity, Product.images?.FirstOrDefault()?.ProductImagePath, "c_fill", true, null, null, true, Resource.Drawable.app_background);

            // Handlers are attached before SetWebViewClient and LoadUrl, so neither the first page
            // finish nor an early PDF link is missed.
            DetailWebViewClient detailWebViewClient = new DetailWebViewClient();
            detailWebViewClient.PageFinished -= DetailWebViewClientPageFinishedEvent;
            detailWebViewClient.PageFinished += DetailWebViewClientPageFinishedEvent;

            detailWebViewClient.PDFRequested -= DetailWebViewClientPDFRequestedEvent;
            detailWebViewClient.PDFRequested += DetailWebViewClientPDFRequestedEvent;

            DetailWebView.SetWebViewClient(detailWebViewClient);
            DetailWebView.LoadUrl($"https://nutrition.example/home/Nutritional?linkpage={Product.product.NutritionalLink}");
        }
    }
}
