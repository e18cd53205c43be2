/*
 * Holds a token response from the identity server, with the username and issue time supplied by
 * the caller of CreateAsync, and derives from them whether the token is still valid and the
 * Authorization header to send.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Calvanix.LANNORIA.Mobile.Models.AuthorizationService
{
    /// <summary>
    /// The tokens of a signed-in subscriber, read from the identity server's token response.
    /// </summary>
    public class Authorization
    {
        public string Username { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public string TokenType { get; set; }
        public int ExpiresIn { get; set; }
        public DateTimeOffset IssuedAt { get; set; }

        /// <summary>
        /// Expires IssuedAt plus ExpiresIn seconds later: issued at 12:00 with 3600 it is valid
        /// before 13:00, and with 0 it is never valid. JsonIgnore keeps the derived values out of
        /// stored JSON.
        /// </summary>
        [JsonIgnore]
        public bool IsValid => DateTimeOffset.Now < IssuedAt.AddSeconds(ExpiresIn);

        /// <summary>
        /// A missing token type falls back to "Bearer".
        /// </summary>
        [JsonIgnore]
        public AuthenticationHeaderValue AuthenticationHeader => new AuthenticationHeaderValue(TokenType ?? "Bearer", AccessToken);

        public static async Task<Authorization> CreateAsync(string username, DateTimeOffset issuedAt, HttpResponseMessage response, JsonSerializerSettings jsonSerializerSettings)
        {
            var authorization = JsonConvert.DeserializeObject<Authorization>(await response.Content.ReadAsStringAsync(), jsonSerializerSettings);
            authorization.Username = username;
            authorization.IssuedAt = issuedAt;
            return authorization;
        }
    }
}
