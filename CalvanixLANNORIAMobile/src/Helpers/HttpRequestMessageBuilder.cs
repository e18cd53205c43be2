/*
 * Collects a method, URI, body, Accept types and headers through chained calls and turns them into
 * a new HttpRequestMessage on every Build or implicit conversion. The body is kept as a factory
 * rather than as an HttpContent, so each built message gets content of its own. The method is GET
 * until Method is called.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;

namespace Calvanix.LANNORIA.Mobile.Helpers
{
    /// <summary>
    /// Builds an HttpRequestMessage step by step; each conversion makes a new message, so a
    /// builder can be sent again (as a retry after a token refresh does).
    /// </summary>
    public class HttpRequestMessageBuilder
    {
        private HttpMethod _method = HttpMethod.Get;
        private Uri _uri;
        private Func<HttpContent> _content;
        private readonly List<string> _accept = new List<string>();
        private readonly List<KeyValuePair<string, string>> _headers = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Lets a builder be passed where an HttpRequestMessage is expected; each conversion calls
        /// Build again.
        /// </summary>
        public static implicit operator HttpRequestMessage(HttpRequestMessageBuilder builder) => builder.Build();

        public HttpRequestMessageBuilder Method(HttpMethod method)
        {
            _method = method;
            return this;
        }

        public HttpRequestMessageBuilder Uri(Uri uri)
        {
            _uri = uri;
            return this;
        }

        public HttpRequestMessageBuilder Uri(string uri) => Uri(new Uri(uri));

        public HttpRequestMessageBuilder JsonContent(object value)
        {
            // The value is serialized once, here, so changes made to it after this call do not
            // reach later messages.
            var json = JsonConvert.SerializeObject(value);
            _content = () => new StringContent(json, Encoding.UTF8, "application/json");
            return this;
        }

        public HttpRequestMessageBuilder FormUrlEncodedContent(IEnumerable<KeyValuePair<string, string>> values)
        {
            // The pairs are enumerated each time a message is built, not here.
            _content = () => new FormUrlEncodedContent(values);
            return this;
        }

        public HttpRequestMessageBuilder Accept(string mediaType)
        {
            _accept.Add(mediaType);
            return this;
        }

        public HttpRequestMessageBuilder Header(string name, string value)
        {
            _headers.Add(new KeyValuePair<string, string>(name, value));
            return this;
        }

        public HttpRequestMessage Build()
        {
            // Without JsonContent or FormUrlEncodedContent the message has no content, as for a
            // GET.
            var request = new HttpRequestMessage(_method, _uri) { Content = _content?.Invoke() };
            foreach (var mediaType in _accept)
            {
                request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(mediaType));
            }
            foreach (var header in _headers)
            {
                // TryAddWithoutValidation skips format checks and returns false instead of
                // throwing for a name the request headers refuse, in which case that header is
                // left out.
                request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            return request;
        }
    }
}
