/*
 * Checks the app's stored state from four sides: the static Settings store keeping and clearing
 * the signed-in user's objects, and cached content being completed from details and grouped by
 * category. It also checks the SQLite storage keeping ids and read times and deleting by age, and
 * AuthorizationService getting, refreshing and dropping tokens against TokenServer. Settings and
 * TokenServer are static, so what one test sets is still there for the next. The token test
 * therefore sets Settings.Authorization itself rather than relying on a clean start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Calvanix.LANNORIA.Mobile.Exceptions;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Helpers;
using Calvanix.LANNORIA.Mobile.Interfaces;
using Calvanix.LANNORIA.Mobile.Models;
using Authorization = Calvanix.LANNORIA.Mobile.Models.AuthorizationService.Authorization;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.AccountService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;
using Calvanix.LANNORIA.Mobile.Services;
using Xunit;

namespace CalvanixLANNORIAMobile.Tests.Core
{
    public class StateTests
    {
        [Fact]
        public void SettingsKeepStoredObjectsAndForgetTheUserOnClear()
        {
            // Issued now with ExpiresIn of 3600 seconds, so IsValid below is true. The header text
            // joins TokenType and AccessToken, giving "Bearer a".
            Settings.Authorization = new Authorization { Username = "9780000001", AccessToken = "a", RefreshToken = "r", TokenType = "Bearer", ExpiresIn = 3600, IssuedAt = DateTimeOffset.Now };
            Settings.MainUser = new User
            {
                TelephoneNumber = "9780000001",
                Balance = 12.5,
                PrepaidPackages = new List<Package> { new Package { Type = PackageType.Minutes, RemainingValue = 30, ExpiryDate = new DateTime(2030, 1, 2) } },
                ResourceBalances = new List<Content<ResourceBalance>> { new Content<ResourceBalance> { Options = 1, Metadata = new ResourceBalance { UnitType = UnitType.Megabytes, Value = 1024 } } }
            };
            // The full list starts with the bundle's own number and then its linked accounts,
            // which the PhoneAdditional assertion reads as "9780000001", "9780000002".
            Settings.Accounts = AccountBundle.CreateFullAccountList(new AccountBundle("9780000001", "Я") { Accounts = new List<Account> { new Account { AccountId = 2, PhoneAdditional = "9780000002" } } });
            Settings.Profiles = new ProfilesData { Profiles = new List<SubscriberInfo> { new SubscriberInfo { TelephoneNumber = "9780000002" } } };
            Settings.City = "Ялта";
            Settings.RememberMainUser = true;

            Assert.True(Settings.Authorization.IsValid);
            Assert.Equal("Bearer a", Settings.Authorization.AuthenticationHeader.ToString());
            // Nested lists, dates and enum values come back intact when read again from Settings.
            var user = Settings.MainUser;
            Assert.Equal(12.5, user.Balance);
            Assert.Equal(new DateTime(2030, 1, 2), user.PrepaidPackages.Single().ExpiryDate);
            Assert.Equal(UnitType.Megabytes, user.ResourceBalances.Single().Metadata.UnitType);
            Assert.Equal(new[] { "9780000001", "9780000002" }, Settings.Accounts.Select(x => x.PhoneAdditional));
            Assert.Equal("9780000002", Settings.Profiles.Profiles.Single().TelephoneNumber);

            // Clearing drops the user, the accounts and the remember flag, but the chosen city
            // stays.
            Settings.ClearUserSettings();
            Assert.Null(Settings.MainUser);
            Assert.Null(Settings.Accounts);
            Assert.False(Settings.RememberMainUser);
            Assert.Equal("Ялта", Settings.City);

            // Signing out removes the key, which is what IsAuthorized looks for.
            Settings.Authorization = null;
            Assert.False(Settings.Contains(nameof(Settings.Authorization)));
        }

        [Fact]
        public void ContentIsCompletedFromDetailsAndGroupedByCategory()
        {
            // The cached copy has no description and no features, which is why IsComplete is false
            // until the details are merged in.
            var cached = new Content<Service> { Id = 7, Metadata = new Service { Category = "Интернет", IsActivatable = true } };
            var details = new Content<Service> { Id = 7, Description = "<p>…</p>", Metadata = new Service { Features = new List<Feature> { new Feature { Key = "k" } } } };

            Assert.False(cached.IsComplete());
            // CompleteWith fills the cached instance in place and returns that same object, so the
            // Same check holds.
            var completed = cached.CompleteWith(details);
            Assert.Same(cached, completed);
            Assert.True(completed.IsComplete());
            Assert.Equal("<p>…</p>", completed.Description);
            Assert.Equal("k", completed.Metadata.Features.Single().Key);

            // Without a cached entry the details are taken as they are, with their status synced.
            var fetched = ((Content<Service>)null).CompleteWith(new Content<Service> { Metadata = new Service { IsActivatable = true, TariffAvailability = false } });
            Assert.Equal(ActivationStatus.CannotBeActivatedWithUserPlan, fetched.Metadata.ActivationStatus);

            // Groups keep the order in which each category first appears. Ids 0 and 2 share the
            // first group, and id 1 forms the second.
            var categories = new[] { "Звонки", "Интернет", "Звонки" }
                .Select((x, i) => new Content<QuestionAnswer> { Id = i, Metadata = new QuestionAnswer { Category = x } })
                .ToCategoryList();
            Assert.Equal(new[] { "Звонки", "Интернет" }, categories.Select(x => x.Key));
            Assert.Equal(new long[] { 0, 2 }, categories[0].Select(x => x.Id));
        }

        /// <summary>
        /// Minimal entity for the storage test. The nullable Id is filled by auto-increment when
        /// the entry is first stored, and is read back from the returned object.
        /// </summary>
        public class StoredEntity : IDatabaseEntity
        {
            [SQLite.PrimaryKey, SQLite.AutoIncrement]
            public int? Id { get; set; }
            public string Key { get; set; }
            public DateTimeOffset LastAccessed { get; set; }
            public string Content { get; set; }
        }

        [Fact]
        public async Task StoredEntriesKeepTheirIdAndTheTimeOfTheirLastReadAndAgeOut()
        {
            var storage = new SQLiteStorageService();
            // Clearing first means the key lookups below see only the two entries made here.
            await storage.DeleteAllAsync<StoredEntity>();
            var first = await storage.CreateOrUpdateAsync(new StoredEntity { Key = "first", Content = "1", LastAccessed = DateTimeOffset.Now });
            var second = await storage.CreateOrUpdateAsync(new StoredEntity { Key = "second", Content = "2", LastAccessed = DateTimeOffset.Now });
            // Entries can be fetched both by numeric Id and by Key.
            Assert.Equal("1", (await storage.GetAsync<StoredEntity>(first.Id.Value))?.Content);
            Assert.Equal("2", (await storage.GetAsync<StoredEntity>(second.Id.Value))?.Content);

            // Each read above and below marks the entry as read now.
            var read = await storage.GetAsync<StoredEntity>("first");
            Assert.InRange(read.LastAccessed, DateTimeOffset.Now.AddMinutes(-1), DateTimeOffset.Now);
            Assert.InRange((await storage.GetAsync<StoredEntity>("first")).LastAccessed, DateTimeOffset.Now.AddMinutes(-1), DateTimeOffset.Now);

            // An age of zero deletes every entry, even ones read moments ago.
            await storage.DeleteAllAsync<StoredEntity>(TimeSpan.Zero);
            Assert.Null(await storage.GetAsync<StoredEntity>("first"));
            Assert.Null(await storage.GetAsync<StoredEntity>("second"));
        }

        /// <summary>
        /// Canned token reply. The refresh token is the access token plus "-refresh", so a later
        /// refresh grant can be matched to the token it replaced.
        /// </summary>
        private static HttpResponseMessage Tokens(string accessToken, int expiresIn) => new HttpResponseMessage(HttpStatusCode.OK)
        {
            Content = new StringContent($"{{\"access_token\":\"{accessToken}\",\"refresh_token\":\"{accessToken}-refresh\",\"expires_in\":{expiresIn},\"token_type\":\"Bearer\"}}")
        };

        [Fact]
        public async Task TokensAreObtainedRefreshedAndDroppedWhenRejected()
        {
            // TokenServer records each posted form, with its path, in Forms and answers with
            // Reply. Clearing Forms makes the indexes below count from this test's first request.
            TokenServer.Forms.Clear();
            // An ExpiresIn of zero makes the first token expired at once, forcing the refresh path
            // on the next header request.
            TokenServer.Reply = form => Tokens("first", 0);
            var service = new AuthorizationService();

            await service.LoginAsync("9780000001", "secret", true);
            var login = TokenServer.Forms.Single();
            Assert.Equal(("/connect/token", "password", "secret"), (login["path"], login["grant_type"], login["password"]));
            Assert.True(service.IsAuthorized);
            Assert.Equal("9780000001", Settings.Authorization.Username);

            // The token has expired, so the header comes from a refresh grant.
            TokenServer.Reply = form => Tokens("second", 3600);
            Assert.Equal("Bearer second", (await service.GetAuthenticationHeaderAsync()).ToString());
            Assert.Equal(("refresh_token", "first-refresh"), (TokenServer.Forms[1]["grant_type"], TokenServer.Forms[1]["refresh_token"]));
            // The second call reuses the token that is valid for an hour, so no third form is
            // posted.
            Assert.Equal("Bearer second", (await service.GetAuthenticationHeaderAsync()).ToString());
            Assert.Equal(2, TokenServer.Forms.Count);

            // A refresh token the server no longer takes ends the session.
            Settings.Authorization = new Authorization { Username = "9780000001", RefreshToken = "old", IssuedAt = DateTimeOffset.Now };
            TokenServer.Reply = form => new HttpResponseMessage(HttpStatusCode.BadRequest) { Content = new StringContent("{\"error\":\"invalid_grant\"}") };
            var exception = await Assert.ThrowsAsync<AuthorizationException>(() => service.GetAuthenticationHeaderAsync());
            Assert.Equal(AuthorizationExceptionCode.InvalidGrant, exception.Code);
            // After the invalid_grant reply, the stored authorization is gone.
            Assert.False(service.IsAuthorized);
        }
    }
}
