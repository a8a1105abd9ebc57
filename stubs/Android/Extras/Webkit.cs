// Stand-in for Android.Webkit (Mono.Android): a WebView that keeps what it was asked to show (no page is fetched or
// run). Loads report OnPageStarted/OnPageFinished to its WebViewClient on the UI queue; the device's `web URL` is a
// navigation the user makes inside the page, so the client is first asked ShouldOverrideUrlLoading.
using System;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;

namespace Android.Webkit
{
    public partial class WebView : ViewGroup
    {
        private WebViewClient client = new WebViewClient();

        public WebView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public WebSettings Settings { get; } = new WebSettings();
        public bool HorizontalScrollBarEnabled { get; set; } = true;

        /// <summary>The address of the page shown ("about:blank" for loaded data).</summary>
        public string Url { get; private set; }

        /// <summary>The markup given to LoadData, or null when an address is shown.</summary>
        public string Data { get; private set; }

        public void SetWebViewClient(WebViewClient client) => this.client = client ?? new WebViewClient();

        public void SetWebChromeClient(WebChromeClient client) { }

        public void LoadUrl(string url) => Load(url, null);

        public void LoadData(string data, string mimeType, string encoding) => Load("about:blank", data);

        /// <summary>No script engine here: the callback gets "null".</summary>
        public void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
            if (resultCallback != null)
            {
                Post(() => resultCallback.OnReceiveValue(new Java.Lang.String("null")));
            }
        }

        /// <summary>Device hook: the user follows a link or the page redirects to an address.</summary>
        public void Navigate(string url)
        {
            if (client.ShouldOverrideUrlLoading(this, new WebResourceRequest(url)))
            {
                return;
            }
            Load(url, null);
        }

        private void Load(string url, string data)
        {
            Url = url;
            Data = data;
            Post(() =>
            {
                client.OnPageStarted(this, url, null);
                client.OnPageFinished(this, url);
            });
        }

        private static void Post(Action action) => new Handler(Looper.MainLooper).Post(action);

        private class WebResourceRequest : Java.Lang.Object, IWebResourceRequest
        {
            public WebResourceRequest(string url)
            {
                Url = Android.Net.Uri.Parse(url);
            }

            public Android.Net.Uri Url { get; }
            public bool IsForMainFrame => true;
        }
    }

    public partial interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public partial interface IWebResourceRequest
    {
        Android.Net.Uri Url { get; }
        bool IsForMainFrame { get; }
    }

    public partial class WebSettings : Java.Lang.Object
    {
        public bool AllowUniversalAccessFromFileURLs { get; set; }
        public bool JavaScriptCanOpenWindowsAutomatically { get; set; }
        public bool JavaScriptEnabled { get; set; }
    }

    public partial class WebViewClient : Java.Lang.Object
    {
        public WebViewClient() { }

        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => false;
        public virtual void OnPageStarted(WebView view, string url, Android.Graphics.Bitmap favicon) { }
        public virtual void OnPageFinished(WebView view, string url) { }
        public virtual void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error) { }
        public virtual void OnReceivedSslError(WebView view, SslErrorHandler handler, Android.Net.Http.SslError error) { }
    }

    public partial class WebChromeClient : Java.Lang.Object
    {
        public WebChromeClient() { }
    }

    public abstract partial class WebResourceError : Java.Lang.Object { }

    public partial class SslErrorHandler : Java.Lang.Object { }
}

namespace Android.Net.Http
{
    public partial class SslError : Java.Lang.Object { }
}
