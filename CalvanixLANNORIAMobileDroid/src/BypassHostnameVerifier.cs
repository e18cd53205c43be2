/*
 * Hostname verifier that returns whatever the platform's default HttpsURLConnection verifier
 * decides for each hostname and session.
 */
using Java.Lang;
using Javax.Net.Ssl;
using System;

namespace Calvanix.LANNORIA.Mobile.Droid
{
    class BypassHostnameVerifier: Java.Lang.Object, IHostnameVerifier
    {
        public bool Verify(string hostname, ISSLSession session)
        {
            return HttpsURLConnection.DefaultHostnameVerifier.Verify(hostname, session);
        }
    }
}
