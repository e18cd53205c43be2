/*
 * SSL socket factory that wraps the platform default factory and limits every SSL socket it
 * creates to TLS 1.2. Each CreateSocket overload passes its arguments unchanged to the wrapped
 * factory and runs the result through one helper. Cipher suite queries are forwarded unchanged.
 */
using Android.OS;
using Java.Lang;
using Java.Net;
using Javax.Net;
using Javax.Net.Ssl;
using Java.Util.Concurrent;
using static System.Net.Mime.MediaTypeNames;


namespace Calvanix.LANNORIA.Mobile.Droid
{
    public class Tls12SocketFactory : SSLSocketFactory
    {
        /// <summary>
        /// Captured once per instance from the platform default.
        /// </summary>
        readonly SSLSocketFactory factory = (SSLSocketFactory)SSLSocketFactory.Default;
        private static readonly string[] tls12Protocol = new string[] { "TLSv1.2" };

        public override Socket CreateSocket(Socket socket, string host, int port, bool autoClose)
        {
            return EnableV12Ssl(factory.CreateSocket(socket, host, port, autoClose));
        }

        public override Socket CreateSocket(string host, int port)
        {
            return EnableV12Ssl(factory.CreateSocket(host, port));
        }

        public override Socket CreateSocket(string host, int port, InetAddress localHost, int localPort)
        {
            return EnableV12Ssl(factory.CreateSocket(host, port, localHost, localPort));
        }

        public override Socket CreateSocket(InetAddress host, int port)
        {
            return EnableV12Ssl(factory.CreateSocket(host, port));
        }

        public override Socket CreateSocket(InetAddress address, int port, InetAddress localAddress, int localPort)
        {
            return EnableV12Ssl(factory.CreateSocket(address, port, localAddress, localPort));
        }

        /// <summary>
        /// Even the unconnected socket is restricted before it is returned.
        /// </summary>
        public override Socket CreateSocket()
        {
            return EnableV12Ssl(factory.CreateSocket());
        }

        public override string[] GetDefaultCipherSuites()
        {
            return factory.GetDefaultCipherSuites();
        }

        public override string[] GetSupportedCipherSuites()
        {
            return factory.GetSupportedCipherSuites();
        }

        private Socket EnableV12Ssl(Socket socket)
        {
            // Non-SSL sockets pass through untouched. For SSL sockets the enabled list is
            // replaced, so every protocol other than TLSv1.2 is turned off.
            if (socket is SSLSocket sslSocket)
            {
                sslSocket.SetEnabledProtocols(tls12Protocol);
            }

            return socket;
        }
    }
}
