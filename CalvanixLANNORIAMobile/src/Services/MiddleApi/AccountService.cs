/*
 * Wraps each account endpoint in a method that builds its path under the account base URI and
 * hands the request to the shared request handler with bearer authentication. Reads go through
 * GetAsync, which asks for JSON, deserializes the body with the comma-tolerant double converter
 * and copies the HTTP status onto IContent results. Writes go through PostAsync, which sends its
 * body as JSON and returns the raw response. Only ChangeCriteriaAsync reads that response; the
 * other writes expose it as a plain Task. This class never checks the status code itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Calvanix.LANNORIA.Mobile.Helpers;
using Calvanix.LANNORIA.Mobile.Interfaces;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.AccountService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;
using UriBuilder = Calvanix.LANNORIA.Mobile.Helpers.UriBuilder;

namespace Calvanix.LANNORIA.Mobile.Services.MiddleApi
{
    /// <summary>
    /// The subscriber's data on the middle API ({MapiBaseUrl}/account/{username}/...), sent with the
    /// signed-in user's bearer token; the username may be the main number or a linked one.
    /// </summary>
    public class AccountService : IAccountService
    {
        /// <summary>
        /// Resolved when the service is constructed, so IRequestHandler must be registered in
        /// ServiceLocator first, or Get throws InvalidOperationException.
        /// </summary>
        private readonly IRequestHandler _requestHandler = ServiceLocator.Instance.Get<IRequestHandler>();
        /// <summary>
        /// TrimEnd drops any trailing slash before "/account/" is added, so a base URL with or
        /// without one gives the same single slash.
        /// </summary>
        private readonly Uri _baseUri = new Uri(AppBuildSettings.MapiBaseUrl.TrimEnd('/') + "/account/");
        /// <summary>
        /// Lets numbers that arrive as strings, such as "12,5", fill the double members of the
        /// results.
        /// </summary>
        private readonly JsonSerializerSettings _jsonSerializerSettings = new JsonSerializerSettings
        {
            Converters = { new DoubleJsonConverter() }
        };

        #region Profile

        public Task<Content<SubscriberInfoMetadata>> GetProfileAsync(string username, bool includeMetadata = false, bool includeContent = false, bool includeChildContent = false, string infoContent = null, CancellationToken cancellationToken = default)
        {
            // Each flag and infoContent are passed to the query list, defaults included.
            return GetAsync<Content<SubscriberInfoMetadata>>(username, "/profile", cancellationToken,
                ("includeMetadata", includeMetadata), ("includeContent", includeContent), ("includeChildContent", includeChildContent), ("infoContent", infoContent));
        }

        public Task<ProfilesData> GetProfilesAsync(string username, bool includeMetadata = false, bool includeContent = false, bool includeChildContent = false, string infoContent = null, CancellationToken cancellationToken = default)
        {
            return GetAsync<ProfilesData>(username, "/profiles", cancellationToken,
                ("includeMetadata", includeMetadata), ("includeContent", includeContent), ("includeChildContent", includeChildContent), ("infoContent", infoContent));
        }

        public Task<ContentList<PromoteButton>> GetPromoteButtonsAsync(string username, CancellationToken cancellationToken = default)
        {
            // No query parameters; the params array is empty.
            return GetAsync<ContentList<PromoteButton>>(username, "/promote-buttons", cancellationToken);
        }

        public Task ChangeUserStatusAsync(string username, int status, CancellationToken cancellationToken = default)
        {
            // The status goes in the body as {"Status": status}, with no query.
            return PostAsync(username, "/status", new { Status = status }, cancellationToken);
        }

        public Task ChangeResourceBalanceMinutesAsync(string username, int value, CancellationToken cancellationToken = default)
        {
            // Minutes and traffic each have their own path; the amount goes in the body as Value.
            return PostAsync(username, "/conversions/minutes", new { Value = value }, cancellationToken);
        }

        public Task ChangeResourceBalanceTrafficAsync(string username, int value, CancellationToken cancellationToken = default)
        {
            return PostAsync(username, "/conversions/traffic", new { Value = value }, cancellationToken);
        }

        #endregion

        #region Services

        public Task ActivateServiceAsync(string username, long externalServiceId, CancellationToken cancellationToken = default)
        {
            // Activation and deactivation share ToggleServiceAsync and differ only in State being
            // true or false.
            return ToggleServiceAsync(username, externalServiceId, true, cancellationToken);
        }

        public Task DeactivateServiceAsync(string username, long externalServiceId, CancellationToken cancellationToken = default)
        {
            return ToggleServiceAsync(username, externalServiceId, false, cancellationToken);
        }

        public Task ToggleServiceAsync(string username, long externalServiceId, bool state, CancellationToken cancellationToken = default)
        {
            // The external id goes in the path, so 42 gives "/services/42/toggle", and the wanted
            // state goes in the body.
            return PostAsync(username, $"/services/{externalServiceId}/toggle", new { State = state }, cancellationToken);
        }

        public Task<Content<Service>> GetServiceByIdAsync(string username, long serviceId, CancellationToken cancellationToken = default)
        {
            return GetAsync<Content<Service>>(username, $"/services/{serviceId}", cancellationToken);
        }

        public Task<Content<Service>> GetServiceByExternalIdAsync(string username, long externalServiceId, CancellationToken cancellationToken = default)
        {
            // Looks up by external id under "/services/external/", while GetServiceByIdAsync puts
            // the item id directly under "/services/".
            return GetAsync<Content<Service>>(username, $"/services/external/{externalServiceId}", cancellationToken);
        }

        public Task<ContentList<Service>> GetAvailableServicesAsync(string username, bool includeMetadata = false, bool includeChildContent = false, string excludeMetadata = null, CancellationToken cancellationToken = default)
        {
            return GetAsync<ContentList<Service>>(username, "/services/available", cancellationToken,
                ("includeMetadata", includeMetadata), ("includeChildContent", includeChildContent), ("excludeMetadata", excludeMetadata));
        }

        public Task<ContentList<Service>> GetActiveServicesAsync(string username, bool includeMetadata = false, bool includeChildContent = false, string excludeMetadata = null, CancellationToken cancellationToken = default)
        {
            // Same query as the available list; only the path differs.
            return GetAsync<ContentList<Service>>(username, "/services/active", cancellationToken,
                ("includeMetadata", includeMetadata), ("includeChildContent", includeChildContent), ("excludeMetadata", excludeMetadata));
        }

        #endregion

        #region Plans

        public Task<Content<Plan>> GetPlanByIdAsync(string username, long planId, CancellationToken cancellationToken = default)
        {
            return GetAsync<Content<Plan>>(username, $"/plans/{planId}", cancellationToken);
        }

        public Task<ContentList<Plan>> GetAvailablePlansAsync(string username, bool includeMetadata = false, bool includeChildContent = false, string excludeMetadata = null, CancellationToken cancellationToken = default)
        {
            return GetAsync<ContentList<Plan>>(username, "/plans", cancellationToken,
                ("includeMetadata", includeMetadata), ("includeChildContent", includeChildContent), ("excludeMetadata", excludeMetadata));
        }

        public Task<Content<Plan>> GetUserPlanAsync(string username, CancellationToken cancellationToken = default)
        {
            // "/plan" is the current plan for this GET and the plan change for the POST in
            // ChangePlanAsync.
            return GetAsync<Content<Plan>>(username, "/plan", cancellationToken);
        }

        public Task ChangePlanAsync(string username, long externalPlanId, CancellationToken cancellationToken = default)
        {
            return PostAsync(username, "/plan", new { ExternalPlanId = externalPlanId }, cancellationToken);
        }

        public async Task<List<ActionResult>> ChangeCriteriaAsync(string username, Dictionary<int, int> listCriteria, CancellationToken cancellationToken = default)
        {
            // Json.NET writes the dictionary as an object with its int keys as strings, so {3: 7}
            // is sent as {"3":7}.
            var response = await PostAsync(username, "/plan/criteria", listCriteria, cancellationToken);
            // Unlike the other writes, the response body is read here, as a list of ActionResult,
            // whatever its status.
            return JsonConvert.DeserializeObject<List<ActionResult>>(await response.Content.ReadAsStringAsync(), _jsonSerializerSettings);
        }

        #endregion

        #region Bills

        public Task RequestBillingAsync(string username, string email, string start, string end, CancellationToken cancellationToken = default)
        {
            // Start and end go as given, so the caller sets their format.
            return PostAsync(username, "/billing", new { Email = email, Start = start, End = end }, cancellationToken);
        }

        public Task<DetailsBillData> GetDetailBillDataAsync(string username, string date, CancellationToken cancellationToken = default)
        {
            return GetAsync<DetailsBillData>(username, "/bill", cancellationToken, ("date", date));
        }

        #endregion

        #region HTTP methods

        private Uri CreateUri(string username, string path, (string name, object value)[] query)
        {
            // The username is escaped as one path segment, so "+7978" becomes "%2B7978", and null
            // becomes an empty segment. The path is then appended, as in "%2B7978/profile".
            return new UriBuilder(_baseUri)
                .Path(Uri.EscapeDataString(username ?? "") + path)
                .Query(query.ToList());
        }

        private async Task<T> GetAsync<T>(string username, string path, CancellationToken cancellationToken, params (string name, object value)[] query)
        {
            var request = new HttpRequestMessageBuilder()
                .Method(HttpMethod.Get)
                .Uri(CreateUri(username, path, query))
                .Accept("application/json");
            // The shared handler sends the request with Bearer authentication and the caller's
            // cancellation token.
            HttpResponseMessage response = await _requestHandler.MakeRequestAsync(request, AuthenticationType.Bearer, cancellationToken);
            // The body is deserialized as T whatever the status code.
            var result = JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync(), _jsonSerializerSettings);
            // Only IContent results, such as Content<T> and ContentList<T>, get the status;
            // DetailsBillData does not, and a null result fails the type test and is returned as
            // null.
            if (result is IContent content)
            {
                content.StatusCode = response.StatusCode;
            }
            return result;
        }

        private Task<HttpResponseMessage> PostAsync(string username, string path, object body, CancellationToken cancellationToken)
        {
            // POSTs carry no query parameters, only the JSON body.
            var request = new HttpRequestMessageBuilder()
                .Method(HttpMethod.Post)
                .Uri(CreateUri(username, path, new (string, object)[0]))
                .JsonContent(body)
                .Accept("application/json");
            // The response is returned as is and is not disposed here; the caller owns it.
            return _requestHandler.MakeRequestAsync(request, AuthenticationType.Bearer, cancellationToken);
        }

        #endregion
    }
}
