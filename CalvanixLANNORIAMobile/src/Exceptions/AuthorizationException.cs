/*
 * Builds an exception from a failed HTTP response. CreateAsync reads the body, fills an anonymous
 * template with its error and message fields, maps the error string through ParseCode to an
 * AuthorizationExceptionCode, and passes the message to the base exception. Input it cannot
 * recognize yields code 0, which no enum member names, so callers can tell an unparsed failure
 * from a known one.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Calvanix.LANNORIA.Mobile.Exceptions
{
  public enum AuthorizationExceptionCode
  {
    /// <summary>
    /// Numbering starts at 1 so that 0 stays free for an error string that ParseCode does not
    /// match.
    /// </summary>
    InvalidRequest = 1,
    InvalidClient,
    InvalidGrant,
    UnauthorizedClient,
    UnsupportedGrantType,
    InvalidScope
  }

  public class AuthorizationException : System.Exception
  {
    #region Properties

    public AuthorizationExceptionCode Code { get; }

    #endregion

    #region Constructors

    public AuthorizationException()
    {
    }

    public AuthorizationException(AuthorizationExceptionCode code)
    {
      Code = code;
    }

    public AuthorizationException(AuthorizationExceptionCode code, string message) : base(message)
    {
      Code = code;
    }

    #endregion

    #region Static methods

    public static async Task<AuthorizationException> CreateAsync(
      HttpResponseMessage response,
      JsonSerializerSettings jsonSerializerSettings = null
    )
    {
      var content = await response.Content.ReadAsStringAsync();
      var raw = new
      {
        Error = "",
        ErrorDescription = "",
        Message = ""
      };
      try
      {
        // With null settings Json.NET uses its defaults, which match JSON names to template
        // properties case-insensitively, so "error" fills Error.
        raw = JsonConvert.DeserializeAnonymousType(content, raw, jsonSerializerSettings);
      }
      catch (JsonException)
      {
        // A body that is not JSON carries no code and no message.
        raw = null;
      }

      // A missing or unknown "error" value, or an empty body, becomes code 0 and does not throw.
      var code = ParseCode(raw?.Error);

      // After a failed parse raw is null, so a null message goes to the base class and it shows
      // its default text.
      return new AuthorizationException(code, raw?.Message);
    }

    #endregion

    #region Private methods

    private static AuthorizationExceptionCode ParseCode(string error)
    {
      // The match is exact and case-sensitive. "invalid_grant" gives InvalidGrant (3), while
      // "Invalid_Grant", null or "" fall through to 0.
      switch (error)
      {
        case "invalid_request":
        {
          return AuthorizationExceptionCode.InvalidRequest;
        }
        case "invalid_client":
        {
          return AuthorizationExceptionCode.InvalidClient;
        }
        case "invalid_grant":
        {
          return AuthorizationExceptionCode.InvalidGrant;
        }
        case "unauthorized_client":
        {
          return AuthorizationExceptionCode.UnauthorizedClient;
        }
        case "unsupported_grant_type":
        {
          return AuthorizationExceptionCode.UnsupportedGrantType;
        }
        case "invalid_scope":
        {
          return AuthorizationExceptionCode.InvalidScope;
        }
      }

      return 0;
    }

    #endregion
  }
}
