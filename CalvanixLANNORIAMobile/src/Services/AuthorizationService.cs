/*
 * Obtains, refreshes and revokes OAuth 2.0 tokens against the identity server's /connect
 * endpoints, and keeps the resulting authorization and the selected user in Helpers.Settings. It
 * also sends password and account-bundle requests. LoginAsync logs out first, requests tokens with
 * the password grant, and then loads the profile to fill the main and current user.
 * GetAuthenticationHeaderAsync returns the stored header while it is valid; otherwise it refreshes
 * under a static semaphore, so concurrent callers on any instance trigger one refresh. Token and
 * password calls go through SendAsync on a private HttpClient, while account-bundle calls go
 * through RequestHandler with bearer authentication.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Calvanix.LANNORIA.Mobile.Exceptions;
using Calvanix.LANNORIA.Mobile.Helpers;
using Calvanix.LANNORIA.Mobile.Interfaces;

namespace Calvanix.LANNORIA.Mobile.Services
{
	public class AuthorizationService : IAuthorizationService
	{
		private static readonly string TAG = "AuthorizationService";
		public static string BaseAddress { get; }=AppBuildSettings.IdentityBaseUrl;
				
		
		/// <summary>
		/// Built once from BaseAddress when the type is initialised; the password grant and the
		/// refresh grant both post to this same endpoint.
		/// </summary>
		public static Uri TokenEndpoint { get; } = new Uri($"{BaseAddress}/connect/token");
		
		public static Uri RevocationEndpoint { get; } = new Uri($"{BaseAddress}/connect/revocation");
		

		public IRequestHandler RequestHandler { get; }
		/// <summary>
		/// Tests only whether the Authorization setting is present, not whether its token is still
		/// valid (that is Authorization.IsValid). LogoutAsync reads this in its finally block to
		/// tell whether the session was restored.
		/// </summary>
		public bool IsAuthorized => Helpers.Settings.Contains(nameof(Helpers.Settings.Authorization));


		
		private readonly HttpClient _httpClient = new HttpClient(ServiceLocator.Instance.Get<HttpMessageHandler>());
		private readonly IStringResources _stringResources = ServiceLocator.Instance.Get<IStringResources>();
		/// <summary>
		/// Static with a count of 1, so it is shared by every instance and admits a single token
		/// refresh at a time.
		/// </summary>
		private static SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);
		/// <summary>
		/// Maps snake_case JSON member names onto PascalCase properties. It is used for token
		/// responses and for the error bodies parsed by AuthorizationException.CreateAsync.
		/// </summary>
		private readonly JsonSerializerSettings _jsonSerializerSettings = new JsonSerializerSettings()
		{
			ContractResolver = new DefaultContractResolver()
			{
				NamingStrategy = new SnakeCaseNamingStrategy()
			}
		};

		public AuthorizationService()
		{
			RequestHandler = ServiceLocator.Instance.Get<IRequestHandler>();
		}

		#region Public members
		/// <summary>
		/// Any previous session is revoked first. If that revocation fails with anything but an
		/// AuthorizationException, LogoutAsync restores the old session and rethrows, so the login
		/// stops there. The new tokens are stored before the profile request is made.
		/// </summary>
		public async Task LoginAsync(string username, string password, bool rememberUser, CancellationToken cancellationToken = default(CancellationToken))
		{
			await LogoutAsync(cancellationToken).ConfigureAwait(false);

			Helpers.Settings.Authorization = await ObtainTokensAsync(username, password, cancellationToken).ConfigureAwait(false);
			Helpers.Settings.RememberMainUser = rememberUser;
			// Update main user
			try
			{
				// Only a 401 from the profile request fails the login. Any other profile error is
				// swallowed, and the login still succeeds with the new tokens.
				Helpers.Settings.MainUser = Models.User.CreateFrom((await ServiceLocator.Instance.Get<IAccountService>().GetProfileAsync(username: username, includeMetadata: true, includeContent: true, includeChildContent: false, infoContent: "subscriber,discounts,conversions,criteria", cancellationToken: cancellationToken)).Metadata.SubscriberInfo);
				Helpers.Settings.CurrentUser = Helpers.Settings.MainUser;
				Helpers.Settings.CurrentUsername = Helpers.Settings.MainUser.TelephoneNumber;
			}
			catch (ApiException ex) when (ex.StatusCode == HttpStatusCode.Unauthorized)
			{
				throw;
			}
			catch
			{
				// Cached user data is cleared only when it belongs to a different number than the
				// login name. Logging in again as the same user after a failed profile load
				// therefore keeps the previous profile.
				if (Helpers.Settings.MainUser != null && Helpers.Settings.MainUser.TelephoneNumber != username)
				{
					// Reset subscription data
					Helpers.Settings.MainUser = null;
					Helpers.Settings.CurrentUser = null;
					Helpers.Settings.CurrentUsername = null;
					Helpers.Settings.Email = null;
				}
			}
		}

		/// <summary>
		/// Does nothing when there is no stored authorization. Otherwise it clears the settings
		/// before revoking and puts them back if revocation fails.
		/// </summary>
		public async Task LogoutAsync(CancellationToken cancellationToken = default(CancellationToken))
		{
			Models.AuthorizationService.Authorization authorization = Helpers.Settings.Authorization;
			Models.User currentUser = Helpers.Settings.CurrentUser;
			string currentUsername = Helpers.Settings.CurrentUsername;

			if (authorization == null)
			{
				return;
			}
			
			Helpers.Settings.Authorization = null;
			Helpers.Settings.CurrentUser = null;
			Helpers.Settings.CurrentUsername = null;
			try
			{
				// An AuthorizationException here means the server answered 400 or 401 (see
				// EnsureSuccessStatusCodeAsync), and the session is treated as ended. Network
				// errors and cancellation fall into the general catch and restore the session.
				await RevokeTokensAsync(authorization, cancellationToken).ConfigureAwait(false);
			}
			catch (AuthorizationException)
			{
				// All okay
			}
			catch
			{
				// Restore authentication data
				Helpers.Settings.Authorization = authorization;
				Helpers.Settings.CurrentUser = currentUser;
				Helpers.Settings.CurrentUsername = currentUsername;
				throw;
			}
			finally
			{
				// IsAuthorized is false here unless the general catch restored the authorization.
				// So a revocation that failed on the network keeps the user settings, and every
				// other outcome clears them.
				if (!IsAuthorized)
				{
					// Reset user data
					Helpers.Settings.ClearUserSettings();
				}
			}
		}

		/// <summary>
		/// Double-checked: the first validity test runs without the lock. After the semaphore is
		/// taken, the settings are read again, because another caller may have refreshed or logged
		/// out while this one waited.
		/// </summary>
		public async Task<AuthenticationHeaderValue> GetAuthenticationHeaderAsync(CancellationToken cancellationToken = default(CancellationToken))
		{
			Models.AuthorizationService.Authorization authorization = Helpers.Settings.Authorization;
			// Captured before the refresh, and again once the gate is taken; they are written back
			// after a successful refresh so the selected user survives it.
			Models.User currentUser = Helpers.Settings.CurrentUser;
			string currentUsername = Helpers.Settings.CurrentUsername;

			if (authorization == null)
			{
				throw new AuthorizationException();
			}

			if (authorization.IsValid)
			{
				return authorization.AuthenticationHeader;
			}

			// The wait itself ignores cancellationToken; only the refresh request observes it.
			await _semaphoreSlim.WaitAsync();
			try
			{
				authorization = Helpers.Settings.Authorization;
				currentUser = Helpers.Settings.CurrentUser;
				currentUsername = Helpers.Settings.CurrentUsername;
				if (authorization == null)
				{
					throw new AuthorizationException();
				}
				if (authorization.IsValid)
				{
					return authorization.AuthenticationHeader;
				}


				authorization = await RefreshTokensAsync(Helpers.Settings.Authorization, cancellationToken).ConfigureAwait(false);
				Helpers.Settings.Authorization = authorization;
					
				Helpers.Settings.CurrentUser = currentUser;
				Helpers.Settings.CurrentUsername = currentUsername;
				
				
				return authorization.AuthenticationHeader;
			}
			catch (AuthorizationException)
            {
                Helpers.Settings.Authorization = null;
                Helpers.Settings.CurrentUser = null;
                Helpers.Settings.CurrentUsername = null;
				throw;
			}
			finally
			{
				// Runs on every exit, including the early return and throws inside the try, so the
				// gate is never left held.
				_semaphoreSlim.Release();
			}
		}

		/// <summary>
		/// Unauthenticated GET with the login escaped into the query string. Any non-success status
		/// becomes an ApiException carrying the password-sending warning.
		/// </summary>
		public async Task RequestPasswordAsync(string username, CancellationToken cancellationToken = default(CancellationToken))
		{
			var requestMessage = new HttpRequestMessageBuilder()
			.Method(HttpMethod.Get)
			.Uri(BaseAddress + "/external/sendnewpassword?login=" + Uri.EscapeDataString(username));

			HttpResponseMessage response = await SendAsync(requestMessage, cancellationToken);
			if (!response.IsSuccessStatusCode)
			{
				throw await ApiException.CreateAsync(response.RequestMessage.RequestUri, response.RequestMessage.Method, response, _stringResources.ErrorSendingPasswordWarning);
			} 
		}

		public async Task UpdatePasswordAsync(string username, string currentPassword, string newPassword, CancellationToken cancellationToken = default(CancellationToken))
		{
			var requestMessage = new HttpRequestMessageBuilder()
			.Method(HttpMethod.Post)
				.Uri(BaseAddress + "/external/updatepassword")
			.JsonContent(new
			{
				Login = username,
				CurrentPassword = currentPassword,
				NewPassword = newPassword
			});

			HttpResponseMessage response = await SendAsync(requestMessage, cancellationToken);
			if (response.IsSuccessStatusCode)
			{
				return;
			}
			// A 400 is reported as an AuthorizationException with the InvalidGrant code; every
			// other failure becomes an ApiException.
			if (response.StatusCode == HttpStatusCode.BadRequest)
			{ 
				throw new AuthorizationException(AuthorizationExceptionCode.InvalidGrant);
			}
			else
			{
				throw await ApiException.CreateAsync(response.RequestMessage.RequestUri, response.RequestMessage.Method, response, _stringResources.ErrorSendingDataWarning);
			}
		}
		#endregion

		#region Private API methods

		/// <summary>
		/// "offline_access" is the standard scope for requesting a refresh token, which
		/// RefreshTokensAsync and RevokeTokensAsync later use.
		/// </summary>
		private async Task<Models.AuthorizationService.Authorization> ObtainTokensAsync(string username, string password, CancellationToken cancellationToken = default(CancellationToken))
		{
			var requestMessage = new HttpRequestMessageBuilder()
				.Uri(TokenEndpoint)
				.Method(HttpMethod.Post)
				.FormUrlEncodedContent(new System.Collections.Generic.Dictionary<string, string>()
				{
					{ "grant_type", "password" },
					{ "username", username },
					{ "password", password},
					{ "scope", "api offline_access" },
                    { "client_id", "mobile-app.client" }
				});
			// Taken before sending, so the recorded issue time always precedes the server's.
			DateTimeOffset tokensIssuedAt = DateTimeOffset.Now;
			HttpResponseMessage response = await SendAsync(requestMessage, cancellationToken);
			await EnsureSuccessStatusCodeAsync(response);
			return await Models.AuthorizationService.Authorization.CreateAsync(username, tokensIssuedAt, response, _jsonSerializerSettings);
		}
		
		private async Task<Models.AuthorizationService.Authorization> RefreshTokensAsync(Models.AuthorizationService.Authorization authorization, CancellationToken cancellationToken = default(CancellationToken))
		{
			var requestMessage = new HttpRequestMessageBuilder()
				.Uri(TokenEndpoint)
				.Method(HttpMethod.Post)
				.FormUrlEncodedContent(new System.Collections.Generic.Dictionary<string, string>()
				{
					{ "grant_type", "refresh_token" },
					{ "username", authorization.Username},
					{ "refresh_token", authorization.RefreshToken },
                    { "client_id", "mobile-app.client" }
				});
			DateTimeOffset tokensIssuedAt = DateTimeOffset.Now;
			HttpResponseMessage response = await SendAsync(requestMessage, cancellationToken);
			await EnsureSuccessStatusCodeAsync(response);
			// The new authorization keeps the username of the one being refreshed.
			return await Models.AuthorizationService.Authorization.CreateAsync(authorization.Username, tokensIssuedAt, response, _jsonSerializerSettings);
		}

		/// <summary>
		/// Only the refresh token is sent for revocation; the access token is not.
		/// </summary>
		public async Task RevokeTokensAsync(Models.AuthorizationService.Authorization authorization, CancellationToken cancellationToken = default(CancellationToken))
		{
			var requestMessage = new HttpRequestMessageBuilder()
			.Uri(RevocationEndpoint)
			.Method(HttpMethod.Post)
			.FormUrlEncodedContent(new System.Collections.Generic.Dictionary<string, string>()
			{
				{ "client_id", "mobile-app.client"},
				{ "token", authorization.RefreshToken }
			});
			HttpResponseMessage response = await SendAsync(requestMessage, cancellationToken);
			await EnsureSuccessStatusCodeAsync(response);
		}
		#endregion

		
		#region Account methods

		public async Task<Models.AccountBundle> GetListBundle(string username, CancellationToken cancellationToken = default(CancellationToken))
		{
			var requestUri = new Uri(BaseAddress + "/api/v1.0/bundle/get-list-bundle/" + username);
			return await GetAsync<Models.AccountBundle>(requestUri, cancellationToken);
		}

		public async Task<Models.MiddleApi.AccountService.ResponseResult> AddAccountBundle(string addUserName, string addUserPassword, CancellationToken cancellationToken = default(CancellationToken))
		{
			var requestUri = new Uri(BaseAddress + "/api/v1.0/bundle/set-bundle-account");
			Models.MiddleApi.AccountService.RequestSetBundleAccount requestBundleAccount = new Models.MiddleApi.AccountService.RequestSetBundleAccount
			{
				MsisdnMain = Helpers.Settings.Authorization?.Username,
				MsisdnAdditional = addUserName,
				PassAdditional = addUserPassword
			};
			return await PostAsync<Models.MiddleApi.AccountService.ResponseResult>(requestUri, requestBundleAccount, cancellationToken);
		}
		public async Task<Models.MiddleApi.AccountService.ResponseResult> UpdateNameAccount(string AccountPhone, string AccountName, CancellationToken cancellationToken = default(CancellationToken))
		{
			var requestUri = new Uri(BaseAddress + "/api/v1.0/bundle/update-name-account");
			Models.MiddleApi.AccountService.RequestUpdateNameAccount requestBundleAccountName = new Models.MiddleApi.AccountService.RequestUpdateNameAccount
			{
				MsisdnMain = Helpers.Settings.Authorization?.Username,
				MsisdnAdditional = AccountPhone,
				NameAccountAdditional = AccountName,
			};
			return await PostAsync<Models.MiddleApi.AccountService.ResponseResult>(requestUri, requestBundleAccountName, cancellationToken);
		}
		public async Task<Models.MiddleApi.AccountService.ResponseResult> DeleteAccount(string AccountPhone, CancellationToken cancellationToken = default(CancellationToken))
		{
			var requestUri = new Uri(BaseAddress + "/api/v1.0/bundle/delete-bundle-account");
			Models.MiddleApi.AccountService.RequestDeleteAccount requestDeleteAccount = new Models.MiddleApi.AccountService.RequestDeleteAccount
			{
				MsisdnMain = Helpers.Settings.Authorization?.Username,
				MsisdnAdditional = AccountPhone,
			};
			return await PostAsync<Models.MiddleApi.AccountService.ResponseResult>(requestUri, requestDeleteAccount, cancellationToken);
		}

		#endregion

		#region HTTP methods

		/// <summary>
		/// Reads and deserializes whatever body RequestHandler.MakeRequestAsync returns, using
		/// DoubleJsonConverter; this method does not check the status itself.
		/// </summary>
		private async Task<T> GetAsync<T>(Uri uri, CancellationToken cancellationToken = default(CancellationToken))
		{
			var requestMessage = new HttpRequestMessageBuilder()
			.Method(HttpMethod.Get)
			.Uri(uri)
			.Accept("application/json");
			
			HttpResponseMessage response = await RequestHandler.MakeRequestAsync(requestMessage, AuthenticationType.Bearer, cancellationToken);
			
			string content = await response.Content.ReadAsStringAsync();
			return JsonConvert.DeserializeObject<T>(content,new JsonSerializerSettings()
			{
				Converters = { new DoubleJsonConverter()}
			});
		}

		private async Task<T> PostAsync<T>(Uri uri, object obj, CancellationToken cancellationToken = default(CancellationToken))
		{
			var requestMessage = new HttpRequestMessageBuilder()
			.Method(HttpMethod.Post)
			.Uri(uri)
			.JsonContent(obj)
			.Accept("application/json");
			
			HttpResponseMessage response = await RequestHandler.MakeRequestAsync(requestMessage, AuthenticationType.Bearer, cancellationToken);
			LogHelper.D(TAG, "response = " + response.ToString());
			string content = await response.Content.ReadAsStringAsync();
			return JsonConvert.DeserializeObject<T>(content,new JsonSerializerSettings()
			{
				Converters = { new DoubleJsonConverter()}
			});
		}
		
		
		/// <summary>
		/// Checks connectivity before sending and turns transport failures into
		/// NetworkConnectionException with a user-facing message.
		/// </summary>
		private async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			LogHelper.D(TAG, Utils.requestToString(request));
			if (!Plugin.Connectivity.CrossConnectivity.Current.IsConnected) 
			{
				LogHelper.E(TAG, "Error: " + _stringResources.NoInternetAccessWarning);
				throw new NetworkConnectionException(_stringResources.NoInternetAccessWarning);
			}
			try
			{
				var response = await _httpClient.SendAsync(request, cancellationToken);
				LogHelper.D(TAG, Utils.responseToString(request, response));
				return response;
			}
			catch (Java.Net.UnknownHostException e)
			{
				LogHelper.E(TAG, "Error: " + _stringResources.NoInternetAccessWarning, e);
				throw new NetworkConnectionException(_stringResources.NoInternetAccessWarning, e);
			}
			catch (Java.Net.SocketTimeoutException e)
			{
				LogHelper.E(TAG, "Error: " + _stringResources.GeneralServerErrorWarning, e);
				throw new NetworkConnectionException(_stringResources.GeneralServerErrorWarning, e);
			}
			catch (System.IO.IOException e)
			{
				LogHelper.E(TAG, "Error: " + _stringResources.GeneralServerErrorWarning + "\n" + e.ToString());
				throw new NetworkConnectionException(_stringResources.GeneralServerErrorWarning, e);
			}
			catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
			{
				throw;
			}
			catch (Exception e)
			{
				LogHelper.E(TAG, "Error: " + _stringResources.GeneralServerErrorWarning + "\n" + e.ToString());
				throw new NetworkConnectionException(_stringResources.GeneralServerErrorWarning, e);
			}
		}
		
		/// <summary>
		/// Only 200 counts as success, so another 2xx such as 204 also ends in ApiException. 400
		/// and 401 become AuthorizationException, which LogoutAsync and
		/// GetAuthenticationHeaderAsync rely on.
		/// </summary>
		private async Task EnsureSuccessStatusCodeAsync(HttpResponseMessage response)
		{
			switch (response.StatusCode)
			{
				case HttpStatusCode.OK: return;
				case HttpStatusCode.BadRequest:
				case HttpStatusCode.Unauthorized:
					throw await AuthorizationException.CreateAsync(response, _jsonSerializerSettings);
				default:
					throw await ApiException.CreateAsync(response.RequestMessage.RequestUri, response.RequestMessage.Method, response, null, AuthenticationType.None, null);
			}
		}
		#endregion
	}
}
