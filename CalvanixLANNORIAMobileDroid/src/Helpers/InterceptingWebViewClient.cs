/*
 * Sends links clicked in a WebView to the current activity's router instead of loading them in
 * place, and raises Rendered when a page finishes loading.
 */
using System;
using Android.Net;
using Android.Webkit;
using Plugin.CurrentActivity;
using Uri = Android.Net.Uri;

namespace Calvanix.LANNORIA.Mobile.Droid.Helpers
{
    public class InterceptingWebViewClient : WebViewClient
    {
        Router _router;

        public InterceptingWebViewClient()
        {
            // The router is taken once, at construction. If the current activity is not routable
            // it stays null, and every link loads normally in the WebView.
            if (CrossCurrentActivity.Current.Activity is IRoutableActivity routableActivity)
            {
                _router = routableActivity.Router;
            }
        }

        public event EventHandler Rendered;
        
        #pragma warning disable 618
        public override bool ShouldOverrideUrlLoading(WebView view, string url)
        #pragma warning restore 618
        {
            // The older string overload trims and parses the URL so that both overloads share one
            // path.
            return ShouldOverrideUrlLoading(Uri.Parse(url.Trim()));
        }

        public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
        {
            return ShouldOverrideUrlLoading(request.Url);
        }

        bool ShouldOverrideUrlLoading(Uri url)
        {
            if (_router == null)
            {
                return false;
            }

            // Returning true tells the WebView not to load the URL itself.
            _router.Open(url);
            return true;
        }

        public override void OnPageFinished(WebView view, string url)
        {
            base.OnPageFinished(view, url);
            Rendered?.Invoke(this, EventArgs.Empty);
        }
    }
}
