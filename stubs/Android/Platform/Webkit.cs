// Stand-in for Android.Webkit (Mono.Android): a WebView that keeps the URL or HTML it was given and calls its client's callbacks as a page finishes loading; nothing is fetched or drawn.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace Android.Webkit
{
    public enum CacheModes { Default = -1, Normal = 0, CacheElseNetwork = 1, NoCache = 2, CacheOnly = 3 }

    public interface IWebResourceRequest : IJavaObject
    {
        Android.Net.Uri Url { get; }
    }

    public class WebSettings : Java.Lang.Object
    {
        public virtual bool JavaScriptEnabled { get; set; }
        public virtual CacheModes CacheMode { get; set; } = CacheModes.Default;
        public bool AppCacheEnabled { get; private set; }
        public virtual void SetAppCacheEnabled(bool flag) => AppCacheEnabled = flag;
    }

    public class WebViewClient : Java.Lang.Object
    {
        [Obsolete]
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => false;
        public virtual void OnPageFinished(WebView view, string url) { }
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual void OnProgressChanged(WebView view, int newProgress) { }
    }

    public class WebView : AbsoluteLayout
    {
        private WebViewClient _client;
        private WebChromeClient _chromeClient;

        public WebView(Context context) : base(context) { }
        public WebView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public virtual WebSettings Settings { get; } = new WebSettings();

        /// <summary>The page last loaded: its URL, or the base URL of loaded data.</summary>
        public string Url { get; private set; }

        /// <summary>The HTML last given to LoadDataWithBaseURL (null after LoadUrl).</summary>
        public string Data { get; private set; }

        public virtual void SetWebViewClient(WebViewClient client) => _client = client;
        public virtual void SetWebChromeClient(WebChromeClient client) => _chromeClient = client;

        public virtual void LoadUrl(string url)
        {
            Data = null;
            Finish(url);
        }

        public virtual void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            Data = data;
            Finish(baseUrl ?? "about:blank");
        }

        /// <summary>What a tap on a link in the page does: the client may take the link over, else it loads here.</summary>
        public void ClickLink(string url)
        {
            var client = _client ?? new WebViewClient();
            if (!client.ShouldOverrideUrlLoading(this, new Request(Android.Net.Uri.Parse(url))))
                LoadUrl(url);
        }

        // Nothing is fetched: on the main loop's next turn progress reaches 100 and the client hears that the page finished.
        private void Finish(string url)
        {
            Url = url;
            new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() =>
            {
                _chromeClient?.OnProgressChanged(this, 100);
                _client?.OnPageFinished(this, url);
            });
        }

        private class Request : Java.Lang.Object, IWebResourceRequest
        {
            public Request(Android.Net.Uri url) => Url = url;
            public Android.Net.Uri Url { get; }
        }
    }
}
