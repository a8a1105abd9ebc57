/*
 * Shows a legal or help text fetched by numeric id and rendered as HTML in a WebView. The
 * constructor fixes which content to show and whether it is opened from registration or from
 * settings. OnViewCreated picks the header title and subtitle from these and starts
 * LoadContentAsync. That method fetches the content off the UI thread and hands the result to
 * ApplyContent. A missing result shows an error dialog that navigates back.
 */
using System;
using System.Threading.Tasks;
using Android.Views;
using Android.OS;
using Android.Webkit;
using Android.Net;

using PririFen.Droid.Code;

namespace PririFen.Droid.Code.Settings.Fragments
{
    public class LegalFragment : Fragment
    {
        /// <summary>
        /// Each value is the id passed to GetCMSByID; for example, Faq fetches id 10. NotDefined
        /// gets no title in OnViewCreated.
        /// </summary>
        public enum ContentTypes
        {
            NotDefined = -1,
            TermsAndConditions = 9,
            Faq = 10
        }

        private WebView ContentsView => View.FindViewById<WebView>(Resource.Id.legal_content);


        public static short? TermsAndConditionsVersion { get; set; }

        private ContentTypes ContentType { get; set; }

        private bool IsRegistration { get; set; }

        public LegalFragment(ContentTypes contentType, bool isRegistration = false) : base()
        {
            ContentType = contentType;
            IsRegistration = isRegistration;
        }

        private async void LoadContentAsync()
        {
            RunOnUIThread(() => LoadingComponent.ToggleLoading(true));

            RestaurantApp.Cms cms = null;
            // The cast turns the enum into the CMS id, so TermsAndConditions becomes 9.
            await Task.Run(() => cms = DroidManager.Instance.LoyaltyManager.GetCMSByID((int)ContentType));

            RunOnUIThread(() =>
            {
                ApplyContent(cms);
                LoadingComponent.ToggleLoading(false);
            });
        }

        private void ApplyContent(RestaurantApp.Cms content)
        {
            if (content is null)
            {
                // Declared first so the callback can dismiss the same dialog before navigating
                // back.
                AlertDialogError alertDialog = null;
                alertDialog = new AlertDialogError(Activity, GetString(Resource.String.unavailable), GetString(Resource.String.dialog_unable_to_load_message), null, (c, e) =>
                {
                    alertDialog.Dismiss();
                    RequestReturnNavigation();
                });
                alertDialog.Show();
                return;
            }

            // Texto is wrapped together with the configured stylesheet link before display.
            string content_text = IxroVex.Unified.UnifiedUtils.AddHtmlFontScript(content.Texto, DroidManager.Configuration.AppConfig.StylesheetHref);

            // LoadData with no base64 encoding reads the string as URL-encoded. The HTML is
            // therefore percent-encoded first, so characters such as # and % survive.
            ContentsView.LoadData(Android.Net.Uri.Encode(content_text), "text/html", null);
            ContentsView.HorizontalScrollBarEnabled = false;
            ContentsView.Settings.JavaScriptEnabled = true;
            ContentsView.Touch += ContentsViewTouchEvent;
        }

        /// <summary>
        /// Move actions are marked handled, so drags never reach the WebView's own scrolling. Taps
        /// and other actions still pass through to it.
        /// </summary>
        void ContentsViewTouchEvent(object sender, View.TouchEventArgs e)
        {
            e.Handled = e.Event.Action == MotionEventActions.Move;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.LegalFragmentLayout, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Screen title
            var title = "";
            // Only the two known types set a title; any other type leaves it empty.
            switch (ContentType)
            {
                case ContentTypes.TermsAndConditions:
                    title = GetString(Resource.String.legal_terms_title);
                    break;
                case ContentTypes.Faq:
                    title = GetString(Resource.String.legal_faq_title);
                    break;
            }
            HookHeaderComponent(title, false, false);

            // Subtitle
            var subtitle = "";
            // The subtitle depends only on where the screen was opened from.
            if (IsRegistration)
            {
                subtitle = GetString(Resource.String.legal_registration_subtitle);
            }
            else
            {
                subtitle = GetString(Resource.String.legal_settings_subtitle);
            }
            if (!string.IsNullOrWhiteSpace(subtitle))
            {
                HeaderComponent.SetSubtitle(subtitle);
            }

            LoadContentAsync();
        }
    }
}
