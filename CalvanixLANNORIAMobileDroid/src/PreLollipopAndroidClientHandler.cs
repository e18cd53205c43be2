/*
 * HTTP handler that picks the HTTPS socket factory from the isUseSert build flag before each
 * request on devices below API 21. With the flag on, connections use the shared TLS 1.2 factory.
 * With it off, they use the platform's certificate socket factory with a 1000 ms handshake timeout
 * and no session cache. With the flag off, it also supplies BypassHostnameVerifier on any version.
 */
using Android.Net;
using Android.OS;
using Java.Net;
using Javax.Net.Ssl;
using System.Threading.Tasks;
using Xamarin.Android.Net;
using Http = System.Net.Http;
using HttpsURLConnection = Javax.Net.Ssl.HttpsURLConnection;
using Calvanix.LANNORIA.Mobile.Helpers;
namespace Calvanix.LANNORIA.Mobile.Droid
{
    public class PreLollipopAndroidClientHandler : AndroidClientHandler
    {
        /// <summary>
        /// One factory per handler, reused for every connection it sets up.
        /// </summary>
        private readonly Tls12SocketFactory tls12SocketFactory = new Tls12SocketFactory();

        protected override Task SetupRequest(Http.HttpRequestMessage request, 
            HttpURLConnection connection)
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.Lollipop)
            {
                if (connection is HttpsURLConnection urlConnection)
                {
                    if (AppBuildSettings.isUseSert)
                    {
                        urlConnection.SSLSocketFactory = tls12SocketFactory;
                    }
                    else
                    {
                        urlConnection.SSLSocketFactory = SSLCertificateSocketFactory.GetDefault(1000,
                        null);
                    }
                }
            }
            return base.SetupRequest(request, connection);
        }

        protected override IHostnameVerifier GetSSLHostnameVerifier(HttpsURLConnection connection)
        {
            if (!AppBuildSettings.isUseSert)
            {
                return new BypassHostnameVerifier();
            }
            return base.GetSSLHostnameVerifier(connection);
        }
    }
}
