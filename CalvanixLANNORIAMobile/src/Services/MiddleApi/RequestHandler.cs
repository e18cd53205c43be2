using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Calvanix.LANNORIA.Mobile.Exceptions;
using Calvanix.LANNORIA.Mobile.Helpers;
using Calvanix.LANNORIA.Mobile.Interfaces;

namespace Calvanix.LANNORIA.Mobile.Services.MiddleApi
{
    /// <summary>
    /// Sends the app's requests through the registered HttpMessageHandler. A failed status becomes an
    /// ApiException that carries the status, the content and the authentication used; 304 Not
    /// Modified is handed back for the content cache.
    /// </summary>
    public class RequestHandler : IRequestHandler
    {
        private static readonly string TAG = "RequestHandler";

        private readonly HttpClient _httpClient = new HttpClient(ServiceLocator.Instance.Get<HttpMessageHandler>());
        private readonly IStringResources _stringResources = ServiceLocator.Instance.Get<IStringResources>();

        public async Task<HttpResponseMessage> MakeRequestAsync(HttpRequestMessageBuilder request, AuthenticationType authenticationType, CancellationToken cancellationToken = default)
        {
            HttpRequestMessage requestMessage = request;
            if (authenticationType == AuthenticationType.Bearer)
            {
                // Refreshes the tokens when they have expired; a refused refresh ends the session
                // and throws AuthorizationException.
                requestMessage.Headers.Authorization = await ServiceLocator.Instance.Get<IAuthorizationService>().GetAuthenticationHeaderAsync(cancellationToken);
            }

            HttpResponseMessage response = await SendAsync(requestMessage, cancellationToken);
            if (!response.IsSuccessStatusCode && response.StatusCode != HttpStatusCode.NotModified)
            {
                if (authenticationType == AuthenticationType.Bearer && response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // The server no longer accepts the tokens: the session ends as a refused
                    // refresh ends it, so the screens' restart leads to signing in again.
                    Settings.Authorization = null;
                    Settings.CurrentUser = null;
                    Settings.CurrentUsername = null;
                }
                throw await ApiException.CreateAsync(requestMessage.RequestUri, requestMessage.Method, response, null, authenticationType);
            }
            return response;
        }

        private async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            LogHelper.D(TAG, Utils.requestToString(request));
            if (!Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
            {
                throw new NetworkConnectionException(_stringResources.NoInternetAccessWarning);
            }
            try
            {
                return await _httpClient.SendAsync(request, cancellationToken);
            }
            catch (Java.Net.UnknownHostException e)
            {
                LogHelper.E(TAG, "Error: " + _stringResources.NoInternetAccessWarning, e);
                throw new NetworkConnectionException(_stringResources.NoInternetAccessWarning, e);
            }
            catch (Exception e) when (!cancellationToken.IsCancellationRequested)
            {
                LogHelper.E(TAG, "Error: " + _stringResources.GeneralServerErrorWarning, e);
                throw new NetworkConnectionException(_stringResources.GeneralServerErrorWarning, e);
            }
        }
    }
}
