/*
 * Mirrors a WebView's page-load progress onto a horizontal progress bar set to a determinate scale
 * of 0 to 100.
 */
using Android.Webkit;
using Calvanix.LANNORIA.Mobile.Droid.Views;

namespace Calvanix.LANNORIA.Mobile.Droid.Helpers
{
    public class ProgressiveWebChromeClient : WebChromeClient
    {
        private readonly HorizontalProgressBar _progressBar;
        private static readonly int _maximumProgress = 100;

        public ProgressiveWebChromeClient(HorizontalProgressBar progressBar)
        {
            this._progressBar = progressBar;

            this._progressBar.IsIndeterminate = false;
            this._progressBar.MaximumProgress = _maximumProgress;
        }

        public override void OnProgressChanged(WebView view, int newProgress)
        {
            // Stores the progress, then hides the bar only at 100: e.g. 40 shows the bar at 40,
            // and 100 makes it invisible.
            this._progressBar.Visibility = (this._progressBar.Progress = newProgress) == _maximumProgress ? Android.Views.ViewStates.Invisible : Android.Views.ViewStates.Visible;

            base.OnProgressChanged(view, newProgress);
        }
    }
}
