// Stand-in for Mono.Android's networking types (Java.Net, Javax.Net, Javax.Net.Ssl, Android.Net, Android.Net.Http) and Xamarin.Android.Net.AndroidClientHandler: the handler is a real HttpClientHandler that gives the app's subclasses their setup hooks; sockets are only described, never opened.
using System;
using System.Net.Http;
using System.Net.Security;
using System.Threading;
using System.Threading.Tasks;
using Java.Net;
using Javax.Net;
using Javax.Net.Ssl;

namespace Java.Net
{
    public class URISyntaxException : Java.Lang.Exception
    {
        public URISyntaxException() { }
        public URISyntaxException(string input, string reason) : base(reason + ": " + input) { }
    }

    public class InetAddress : Java.Lang.Object
    {
        public InetAddress(string hostName) => HostName = hostName;

        public string HostName { get; }
    }

    /// <summary>Describes a connection (host, port, enabled protocols); the HTTP stack opens its own.</summary>
    public class Socket : Java.Lang.Object
    {
        public Socket(string host, int port)
        {
            Host = host;
            Port = port;
        }

        public string Host { get; }
        public int Port { get; }
    }

    public abstract class URLConnection : Java.Lang.Object
    {
        protected URLConnection(Uri url) => Url = url;

        public Uri Url { get; }
    }

    public class HttpURLConnection : URLConnection
    {
        public HttpURLConnection(Uri url) : base(url) { }
    }
}

namespace Javax.Net
{
    public abstract class SocketFactory : Java.Lang.Object
    {
        /// <summary>
        /// This stub gives an unconnected socket, unlike Java's SocketFactory, whose no-argument
        /// CreateSocket throws SocketException.
        /// </summary>
        public virtual Socket CreateSocket() => new Socket(null, 0);
        public abstract Socket CreateSocket(string host, int port);
        public abstract Socket CreateSocket(string host, int port, InetAddress localHost, int localPort);
        public abstract Socket CreateSocket(InetAddress host, int port);
        public abstract Socket CreateSocket(InetAddress address, int port, InetAddress localAddress, int localPort);
    }
}

namespace Javax.Net.Ssl
{
    public interface ISSLSession : Android.Runtime.IJavaObject
    {
    }

    public interface IHostnameVerifier : Android.Runtime.IJavaObject
    {
        bool Verify(string hostname, ISSLSession session);
    }

    public class SSLSocket : Socket
    {
        public SSLSocket(string host, int port) : base(host, port) { }

        public string[] EnabledProtocols { get; private set; } = { "TLSv1.2", "TLSv1.3" };

        /// <summary>
        /// Any array, null included, is accepted in this stub, while Java's SSLSocket throws
        /// IllegalArgumentException for null or unsupported protocol names.
        /// </summary>
        public virtual void SetEnabledProtocols(string[] protocols) => EnabledProtocols = protocols;
    }

    public abstract class SSLSocketFactory : SocketFactory
    {
        public static SocketFactory Default { get; } = new DefaultFactory();

        public abstract Socket CreateSocket(Socket s, string host, int port, bool autoClose);
        public abstract string[] GetDefaultCipherSuites();
        public abstract string[] GetSupportedCipherSuites();

        /// <summary>The platform's factory, checking certificates as usual.</summary>
        internal class DefaultFactory : SSLSocketFactory
        {
            public override Socket CreateSocket() => new SSLSocket(null, 0);
            public override Socket CreateSocket(string host, int port) => new SSLSocket(host, port);
            public override Socket CreateSocket(string host, int port, InetAddress localHost, int localPort) => new SSLSocket(host, port);
            public override Socket CreateSocket(InetAddress host, int port) => new SSLSocket(host?.HostName, port);
            public override Socket CreateSocket(InetAddress address, int port, InetAddress localAddress, int localPort) => new SSLSocket(address?.HostName, port);
            public override Socket CreateSocket(Socket s, string host, int port, bool autoClose) => new SSLSocket(host, port);
            /// <summary>
            /// Both lists come back empty in this stub, whereas the platform's factory lists the
            /// cipher suites it offers.
            /// </summary>
            public override string[] GetDefaultCipherSuites() => Array.Empty<string>();
            public override string[] GetSupportedCipherSuites() => Array.Empty<string>();
        }
    }

    public class HttpsURLConnection : HttpURLConnection
    {
        public HttpsURLConnection(Uri url) : base(url) { }

        public virtual SSLSocketFactory SSLSocketFactory { get; set; } = (SSLSocketFactory)SSLSocketFactory.Default;
        public virtual IHostnameVerifier HostnameVerifier { get; set; }

        /// <summary>The platform's check; it is asked only where .NET found the host not named by the certificate.</summary>
        public static IHostnameVerifier DefaultHostnameVerifier { get; } = new StrictVerifier();

        private sealed class StrictVerifier : Java.Lang.Object, IHostnameVerifier
        {
            public bool Verify(string hostname, ISSLSession session) => false;
        }
    }
}

namespace Android.Net
{
    public class SSLSessionCache : Java.Lang.Object
    {
    }

    public class SSLCertificateSocketFactory : Java.Lang.Object
    {
        /// <summary>The platform's factory, checking certificates as usual.</summary>
        public static SSLSocketFactory GetDefault(int handshakeTimeoutMillis, SSLSessionCache cache) => (SSLSocketFactory)SSLSocketFactory.Default;
    }
}

namespace Android.Net.Http
{
    /// <summary>No response cache is installed here, so Installed stays null.</summary>
    public sealed class HttpResponseCache : Java.Lang.Object
    {
        public static HttpResponseCache Installed { get; private set; }

        public void Flush() { }
    }
}

namespace Xamarin.Android.Net
{
    /// <summary>
    /// Sends requests with .NET's own HTTP stack. Before each one the subclass may set up the (described) connection;
    /// for https its socket factory and hostname verifier decide the certificate check, as on Android.
    /// </summary>
    public class AndroidClientHandler : HttpClientHandler
    {
        private static readonly HttpRequestOptionsKey<HttpsURLConnection> connectionKey = new HttpRequestOptionsKey<HttpsURLConnection>(nameof(HttpsURLConnection));

        public AndroidClientHandler()
        {
            ServerCertificateCustomValidationCallback = (request, certificate, chain, errors) =>
            {
                if (errors == SslPolicyErrors.None)
                    return true;
                if (!request.Options.TryGetValue(connectionKey, out var connection))
                    return false;
                // The verifier is given a null session in this stub, where Android passes the live
                // SSLSession of the connection.
                return errors == SslPolicyErrors.RemoteCertificateNameMismatch && connection.HostnameVerifier?.Verify(request.RequestUri.Host, null) == true;
            };
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var url = request.RequestUri;
            var connection = url.Scheme == Uri.UriSchemeHttps ? new HttpsURLConnection(url) : new HttpURLConnection(url);
            await SetupRequest(request, connection).ConfigureAwait(false);
            if (connection is HttpsURLConnection https)
            {
                https.HostnameVerifier = GetSSLHostnameVerifier(https) ?? https.HostnameVerifier;
                request.Options.Set(connectionKey, https);
            }
            return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
        }

        protected virtual Task SetupRequest(HttpRequestMessage request, HttpURLConnection conn) => Task.CompletedTask;

        protected virtual IHostnameVerifier GetSSLHostnameVerifier(HttpsURLConnection connection) => null;
    }
}
