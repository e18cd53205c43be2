/*
 * Posts the filled-in feedback form as JSON to the middle API without an authentication header and
 * returns the server's OperationResult.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Calvanix.LANNORIA.Mobile.Helpers;
using Calvanix.LANNORIA.Mobile.Interfaces;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.FeedbackService;

namespace Calvanix.LANNORIA.Mobile.Services.MiddleApi
{
    /// <summary>
    /// Posts a message to the middle API's feedback ({MapiBaseUrl}/feedback); guests may write too,
    /// so no token is sent.
    /// </summary>
    public class FeedbackService : IFeedbackService
    {
        private readonly IRequestHandler _requestHandler = ServiceLocator.Instance.Get<IRequestHandler>();

        public async Task<OperationResult> PostAsync(Feedback feedback, CancellationToken cancellationToken = default)
        {
            var request = new HttpRequestMessageBuilder()
                .Method(HttpMethod.Post)
                .Uri(new Uri(AppBuildSettings.MapiBaseUrl.TrimEnd('/') + "/feedback"))
                .JsonContent(feedback)
                .Accept("application/json");
            // Failing statuses never get past this call: RequestHandler turns them into
            // ApiException, and missing connectivity into NetworkConnectionException;
            // FeedbackViewModel.SendFeedbackAsync catches both.
            HttpResponseMessage response = await _requestHandler.MakeRequestAsync(request, AuthenticationType.None, cancellationToken);
            // The body is read as an OperationResult; its Success flag, not the HTTP status, tells
            // the caller whether the message was taken.
            return JsonConvert.DeserializeObject<OperationResult>(await response.Content.ReadAsStringAsync());
        }
    }
}
