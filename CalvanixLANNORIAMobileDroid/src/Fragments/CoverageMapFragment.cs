/*
 * Shows the coverage-map web page in a WebView, with a progress bar and an error view that can
 * retry. The retry action checks connectivity. When connected, it shows the bar, clears the
 * message and loads the URL. Otherwise, it hides the bar and shows the no-internet warning. The
 * action is invoked once when the view is created to do the first load, and the client's Rendered
 * event hides the bar.
 */
using Android.OS;
using Android.Views;
using Android.Webkit;
using Plugin.Connectivity;
using static Calvanix.LANNORIA.Mobile.Helpers.ServiceLocator;
using Calvanix.LANNORIA.Mobile.Helpers;
using Calvanix.LANNORIA.Mobile.Droid.Views;
using Calvanix.LANNORIA.Mobile.Interfaces;
using Calvanix.LANNORIA.Mobile.Droid.Extensions;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;

namespace Calvanix.LANNORIA.Mobile.Droid.Fragments
{
    public class CoverageMapFragment : RoutableFragment
    {
        /// <summary>
        /// Static readonly, so it is read from the build settings once and shared by every
        /// instance.
        /// </summary>
        static readonly string _url = AppBuildSettings.CoverageMapUrl;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_coveragemap, container, false);

            SetSupportActionBar(view, Resource.String.fragment_coveragemap_title);

            var progressBar = view.FindViewById<HorizontalProgressBar>(Resource.Id.progressBar);
            var exceptionView = view.FindViewById<RecoverableExceptionView>(Resource.Id.exceptionView);
            var webView = view.FindViewById<WebView>(Resource.Id.webView);

            var client = new InterceptingWebViewClient();

            client.Rendered += (s, e) =>
            {
                progressBar.Visibility = ViewStates.Gone;
            };

            webView.UseDefaultSettings(client);

            exceptionView.WithRetryAction(() =>
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    progressBar.Visibility = ViewStates.Visible;
                    exceptionView.SetMessage(null);

                    webView.LoadUrl(_url);
                }
                else
                {
                    progressBar.Visibility = ViewStates.Gone;
                    exceptionView.SetMessage(Instance.Get<IStringResources>().NoInternetAccessWarning);
                }
            });

            exceptionView.InvokeRetryAction();

            return view;
        }
    }
}
