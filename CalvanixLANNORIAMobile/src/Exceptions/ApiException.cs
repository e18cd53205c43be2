/*
 * Wraps a failed HTTP response in an exception that carries the request method, status code,
 * authentication type and response body. CreateAsync is the only way to build one: it runs the
 * private constructor, then reads the body and stores it as Content. Callers can then turn Content
 * into a typed error model with GetDeserializedContentOrDefault, which reuses the JSON settings
 * passed at creation.
 */
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Helpers;
using Calvanix.LANNORIA.Mobile.Interfaces;
using Calvanix.LANNORIA.Mobile.Models;

namespace Calvanix.LANNORIA.Mobile.Exceptions
{
    public class ApiException : Exception, IContentServiceException
    {
        public HttpMethod HttpMethod { get; set; }

        public HttpStatusCode StatusCode { get; set; }

        public string Content { get; set; }

        public AuthenticationType AuthenticationType { get; }

        public JsonSerializerSettings JsonSerializerSettings { get; }

        public ContentServiceEntity ContentServiceEntity { get; set; }

        /// <summary>
        /// The base message comes from CreateMessage; Content is left unset here and is filled by
        /// CreateAsync.
        /// </summary>
        private ApiException(Uri uri, HttpMethod httpMethod, HttpStatusCode statusCode, string reasonPhrase, HttpResponseHeaders headers, string message = default, AuthenticationType authenticationType = AuthenticationType.None, JsonSerializerSettings jsonSerializerSettings = default)
            : base(CreateMessage(message, statusCode, reasonPhrase))
        {
            HttpMethod = httpMethod;
            StatusCode = statusCode;
            AuthenticationType = authenticationType;
            JsonSerializerSettings = jsonSerializerSettings;
        }

        /// <summary>
        /// Returns default(T) when Content is not present, for example when the body could not be
        /// read. Otherwise it deserializes Content with the settings given at creation, so
        /// malformed JSON throws from here.
        /// </summary>
        public T GetDeserializedContentOrDefault<T>()
        {
            if (!Content.IsPresent())
            {
                return default(T);
            }

            return JsonConvert.DeserializeObject<T>(Content, JsonSerializerSettings);
        }

        public static async Task<ApiException> CreateAsync(Uri uri, HttpMethod httpMethod, HttpResponseMessage response, string message = default, AuthenticationType authenticationType = AuthenticationType.None, JsonSerializerSettings jsonSerializerSettings = default)
        {
            var exception = new ApiException(uri, httpMethod, response.StatusCode, response.ReasonPhrase, response.Headers, message, authenticationType, jsonSerializerSettings);

            // A failure while reading the body is swallowed so the caller still gets the
            // exception, only with Content unset. The body is disposed only after a successful
            // read.
            if (response.Content != null)
            {
                try
                {
                    exception.Content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    response.Content.Dispose();
                }
                catch
                {
                }
            }

            return exception;
        }

        /// <summary>
        /// An explicit message wins. Otherwise a 404 with reason Not Found gives "Response status
        /// code does not indicate success: 404 (Not Found).".
        /// </summary>
        private static string CreateMessage(string message, HttpStatusCode statusCode, string reasonPhrase)
        {
            return message ?? $"Response status code does not indicate success: {(int)statusCode} ({reasonPhrase}).";
        }
    }
}
