/*
 * Runs the app's account, authorization and content services and two view models against the
 * in-process server, which RemoteServer.Use in the constructor starts once and registers into
 * ServiceLocator with no one signed in. xUnit builds a new instance per test, so every test begins
 * signed out. Tests sign in with a fixed number, then edit Settings.Authorization directly to
 * force expired, replayed or forged tokens. Network.Offline is static and shared, so the cache
 * test restores it in finally; otherwise every later request would fail.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Calvanix.LANNORIA.Mobile.Exceptions;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Helpers;
using Calvanix.LANNORIA.Mobile.Interfaces;
using Calvanix.LANNORIA.Mobile.Models;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;
using Calvanix.LANNORIA.Mobile.ViewModels;
using Xunit;

namespace CalvanixLANNORIAMobile.Tests.Remote
{
    /// <summary>
    /// The app's remote services against the stand-in server: sessions, errors, cache and lists.
    /// </summary>
    public class RemoteTests
    {
        private IAccountService Account => ServiceLocator.Instance.Get<IAccountService>();
        private IContentService Content => ServiceLocator.Instance.Get<IContentService>();

        public RemoteTests() => RemoteServer.Use();

        private static Task SignInAsync() => ServiceLocator.Instance.Get<IAuthorizationService>().LoginAsync("9780000001", "123456", true);

        /// <summary>
        /// Backdating IssuedAt by two hours makes the stored tokens due for refresh, and passing
        /// refreshToken swaps in an older one to replay it; the value is assigned back through the
        /// setter rather than only changed in place.
        /// </summary>
        private static void ExpireTokens(string refreshToken = null)
        {
            var authorization = Settings.Authorization;
            authorization.IssuedAt = DateTimeOffset.Now.AddHours(-2);
            authorization.RefreshToken = refreshToken ?? authorization.RefreshToken;
            Settings.Authorization = authorization;
        }

        [Fact]
        public async Task ExpiredTokensAreRefreshedOnceAndARefusedRefreshEndsTheSession()
        {
            await SignInAsync();
            Assert.Equal("9780000001", Settings.CurrentUsername);
            var spent = Settings.Authorization.RefreshToken;

            // The next call must refresh first, so afterwards the stored refresh token differs
            // from the one captured before.
            ExpireTokens();
            var profile = await Account.GetProfileAsync("9780000001", true, true, false, "subscriber");
            Assert.Equal("Иванов Иван Иванович", profile.Metadata.SubscriberInfo.PersonalName);
            Assert.NotEqual(spent, Settings.Authorization.RefreshToken);

            // The server takes each refresh token once.
            ExpireTokens(spent);
            // Replaying the spent token is refused: the call throws AuthorizationException and the
            // stored session is cleared to null.
            var exception = await Assert.ThrowsAsync<AuthorizationException>(() => Account.GetUserPlanAsync("9780000001"));
            Assert.True(exception.IsUnauthorized());
            Assert.Null(Settings.Authorization);
        }

        [Fact]
        public async Task UnlinkedNumberIsForbiddenForTheUserAndAnUnknownTokenUnauthorized()
        {
            await SignInAsync();
            var linked = await Account.GetProfileAsync("9780000002", true, true, false, "subscriber");
            Assert.Equal("Петрова Мария Сергеевна", linked.Metadata.SubscriberInfo.PersonalName);

            // The signed-in user may read the linked 9780000002 but not 9780000003, which answers
            // forbidden rather than unauthorized.
            Settings.CurrentUsername = "9780000003";
            var forbidden = await Assert.ThrowsAsync<ApiException>(() => Account.GetUserPlanAsync("9780000003"));
            Assert.True(forbidden.IsForbiddenForUser());

            // A forged access token comes back as an ApiException marked unauthorized, not as an
            // AuthorizationException.
            var authorization = Settings.Authorization;
            authorization.AccessToken = "forged";
            Settings.Authorization = authorization;
            var unauthorized = await Assert.ThrowsAsync<ApiException>(() => Account.GetUserPlanAsync("9780000001"));
            Assert.True(unauthorized.IsUnauthorized());
        }

        [Fact]
        public async Task ServerMessagesShowUnderTheFields()
        {
            // The server's error text lands under the password field for a wrong password, and
            // under the phone field for a number outside the network, with status 400.
            var viewModel = new AuthorizationViewModel { PhoneNumber = "+7 (978) 000-00-01", Password = "wrong" };
            await Assert.ThrowsAsync<AuthorizationException>(() => viewModel.LoginAsync());
            Assert.Equal("Неверный номер телефона или пароль", viewModel.PasswordValidationMessage);

            viewModel.PhoneNumber = "+7 (900) 000-00-00";
            var exception = await Assert.ThrowsAsync<ApiException>(() => viewModel.SendPasswordAsync());
            Assert.Equal(HttpStatusCode.BadRequest, exception.StatusCode);
            Assert.Equal("Этот номер не обслуживается в нашей сети", viewModel.PhoneNumberValidationMessage);
        }

        [Fact]
        public async Task EachCacheModeServesTheStoredAnswerWhenItShould()
        {
            // Clearing the stored content entities makes the first call go to the network and
            // return OK; the identical second call gets NotModified and still yields the five
            // stored cities.
            await ServiceLocator.Instance.Get<IStorageService>().DeleteAllAsync<ContentServiceEntity>();
            Assert.Equal(HttpStatusCode.OK, (await Content.GetAllAsync<City>("cities", orderBy: "title")).StatusCode);
            var unchanged = await Content.GetAllAsync<City>("cities", orderBy: "title");
            Assert.Equal((HttpStatusCode.NotModified, 5), (unchanged.StatusCode, unchanged.List.Count));
            Assert.Equal(HttpStatusCode.OK, (await Content.GetAllAsync<City>("cities", cacheMode: CacheMode.CacheElseNetwork)).StatusCode);

            Network.Offline = true;
            try
            {
                // Offline, the default mode throws NetworkConnectionException instead of falling
                // back to the store.
                await Assert.ThrowsAsync<NetworkConnectionException>(() => Content.GetAllAsync<City>("cities", orderBy: "title"));
                // The stored answers differ by query: without orderBy the first city is
                // Симферополь, while the title-ordered answer that NetworkElseCache falls back to
                // starts with Керчь.
                var stored = await Content.GetAllAsync<City>("cities", cacheMode: CacheMode.CacheElseNetwork);
                Assert.Equal((HttpStatusCode.NotModified, "Симферополь"), (stored.StatusCode, stored.List[0].Title));
                var fallback = await Content.GetAllAsync<City>("cities", orderBy: "title", cacheMode: CacheMode.NetworkElseCache);
                Assert.Equal((HttpStatusCode.NotModified, "Керчь"), (fallback.StatusCode, fallback.List[0].Title));
            }
            finally
            {
                // Reset even on failure, since Offline is static and would break every later test.
                Network.Offline = false;
            }
        }

        [Fact]
        public async Task ListsArePagedInOrderAndEventsFilteredByDate()
        {
            // Page 2 of size 3 over 4 articles by descending publish date leaves 4 − 3 = 1 item,
            // id 204.
            var page = await Content.GetAllAsync<Article>("news", 2, 3, orderBy: "publishDate&desc");
            Assert.Equal((2, 4L), (page.Page, page.Total));
            Assert.Equal(new long[] { 204 }, page.List.Select(x => x.Id));

            var events = new EventListViewModel();
            await events.RefreshAsync();
            Assert.Null(events.ExceptionThrown);
            Assert.Equal(new[] { "Фестиваль вина", "Концерт органной музыки", "Парад яхт", "Ярмарка ремёсел" }, events.Items.Select(x => x.Title));

            // Moving the date two days ahead narrows the four default events to the two that match
            // it.
            events.Date = DateTime.Today.AddDays(2);
            await events.RefreshAsync();
            Assert.Equal(new[] { "Фестиваль вина", "Парад яхт" }, events.Items.Select(x => x.Title));
        }
    }
}
