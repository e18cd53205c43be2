/*
 * Declares the sign-in contract: logging in and out, producing the authentication header for
 * outgoing requests, requesting and changing passwords, revoking tokens, and managing a bundle of
 * linked accounts. IsAuthorized exposes the current state, and every method is asynchronous with
 * an optional cancellation token.
 */
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Calvanix.LANNORIA.Mobile.Models;
using Calvanix.LANNORIA.Mobile.Models.AuthorizationService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.AccountService;

namespace Calvanix.LANNORIA.Mobile.Interfaces
{
  public interface IAuthorizationService
  {
    #region Properties

    bool IsAuthorized { get; }

    #endregion

    #region Methods

    Task LoginAsync(
      string username,
      string password,
      bool shouldRemember,
      CancellationToken cancellationToken = default
    );

    Task LogoutAsync(
      CancellationToken cancellationToken = default
    );

    /// <summary>
    /// The result is an AuthenticationHeaderValue, the type that HttpRequestHeaders.Authorization
    /// accepts.
    /// </summary>
    Task<AuthenticationHeaderValue> GetAuthenticationHeaderAsync(
      CancellationToken cancellationToken = default
    );

    Task RequestPasswordAsync(
      string username,
      CancellationToken cancellationToken = default
    );

    Task UpdatePasswordAsync(
      string username,
      string currentPassword,
      string newPassword,
      CancellationToken cancellationToken = default
    );

    /// <summary>
    /// The Authorization record to revoke is passed in explicitly.
    /// </summary>
    Task RevokeTokensAsync(
      Authorization authorization,
      CancellationToken cancellationToken = default
    );

    Task<AccountBundle> GetListBundle(string username, CancellationToken cancellationToken = default
    );

    /// <summary>
    /// The bundle edits return a ResponseResult instead of a bare Task, and UpdateNameAccount and
    /// DeleteAccount pick the account by its phone.
    /// </summary>
    Task<ResponseResult> AddAccountBundle(string addUserName,string addUserPassword,
      CancellationToken cancellationToken = default
    );

    Task<ResponseResult> UpdateNameAccount(string AccountPhone, string AccountName, CancellationToken cancellationToken = default)
    ;

    Task<ResponseResult> DeleteAccount(string AccountPhone, CancellationToken cancellationToken = default);
    #endregion
  }
}
