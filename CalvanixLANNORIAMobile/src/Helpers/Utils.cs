/*
 * Renders HTTP requests and responses as text for logging. Both methods block on the content read
 * with .Result and never throw; on an error they return error text or a fallback instead.
 * Responses are pretty-printed when the body parses as JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;

namespace Calvanix.LANNORIA.Mobile.Helpers
{
    public class Utils
    {
        private static readonly string TAG = "Utils";

        public static string requestToString(HttpRequestMessage request)
        {
            try
            {
                // A null request or null content is printed as the literal text null.
                return "REQUEST:\n"
                    + (request?.ToString() ?? "null")
                    + "\nContent:\n"
                    + (request?.Content?.ReadAsStringAsync()?.Result ?? "null");
            }
            catch (Exception e)
            {
                return $"requestToString error: {e}";
            }
        }

        public static string responseToString(HttpRequestMessage request, HttpResponseMessage response)
        {
            try
            {
                var responseContent = response?.Content?.ReadAsStringAsync()?.Result;
                // JToken.Parse throws on a null or non-JSON body, which sends control to the catch
                // block below.
                var jsonObject = JToken.Parse(responseContent);

                return $"RESPONSE for request: {request?.RequestUri?.ToString() ?? "null"}\n"
                    + (response?.ToString() ?? "null")
                    + "\nContent:\n"
                    + (jsonObject?.ToString(Formatting.Indented) ?? "null");
            }
            catch (Exception e)
            {
                // After logging the parse error, falls back to the raw body text, which reads the
                // content a second time.
                LogHelper.E(TAG, $"responseToString error: {e}");

                return $"RESPONSE for request: {request?.RequestUri?.ToString() ?? "null"}\n"
                    + (response?.ToString() ?? "null")
                    + $"\nContent:\n"
                    + (response?.Content?.ReadAsStringAsync()?.Result ?? "null");
            }
        }
    }
}
