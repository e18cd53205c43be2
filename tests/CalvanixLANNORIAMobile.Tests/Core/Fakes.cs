/*
 * Sets up the test assembly so that app classes run against fakes instead of a phone and a server.
 * A module initializer points the app's data folder at a fresh temp folder and registers the fakes
 * in the service locator before any test runs. Texts answers each text with its own name.
 * PagedContentService pages the static Items list and counts calls, NoRequestHandler refuses every
 * request, and TokenServer records each form it receives and answers with the reply the test
 * chose. Because these fakes keep static state shared by every test, tests in this assembly run
 * one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Calvanix.LANNORIA.Mobile.Helpers;
using Calvanix.LANNORIA.Mobile.Interfaces;
using Calvanix.LANNORIA.Mobile.Models;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalvanixLANNORIAMobile.Tests.Core
{
    /// <summary>
    /// The app's folder goes to a fresh temp folder and the services the tested classes look up are
    /// registered, as MainApplication does on a phone.
    /// </summary>
    internal static class TestEnvironment
    {
        /// <summary>
        /// Runs once when the test assembly loads, before any test code.
        /// </summary>
        [ModuleInitializer]
        internal static void Initialize()
        {
            // The "N" format gives 32 hex digits without hyphens, so each test run gets its own
            // folder name.
            var folder = Path.Combine(Path.GetTempPath(), "calvanix-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("ANDROID_APP_DATA", folder);
            // Deletes the folder and everything in it when the process ends, if it was created.
            AppDomain.CurrentDomain.ProcessExit += (s, e) => { if (Directory.Exists(folder)) Directory.Delete(folder, true); };
            ServiceLocator.Instance.Register<IStringResources, Texts>();
            ServiceLocator.Instance.Register<IContentService, PagedContentService>();
            ServiceLocator.Instance.Register<IRequestHandler, NoRequestHandler>();
            ServiceLocator.Instance.Register<HttpMessageHandler, TokenServer>();
            // This is the app's real authorization service, not a fake; it is resolved together
            // with the fakes registered above.
            ServiceLocator.Instance.Register<IAuthorizationService, Calvanix.LANNORIA.Mobile.Services.AuthorizationService>();
        }
    }

    /// <summary>
    /// Each text is its own name, so a test can tell which one was chosen.
    /// </summary>
    public class Texts : IStringResources
    {
        /// <summary>
        /// Every other member answers with its own property name, but this one is a real folder
        /// path.
        /// </summary>
        public string AppDirectory => Path.GetTempPath();
        public string InternetConnectionRestoredMessage => nameof(InternetConnectionRestoredMessage);
        public string NoInternetAccessWarning => nameof(NoInternetAccessWarning);
        public string GeneralErrorWarning => nameof(GeneralErrorWarning);
        public string GeneralServerErrorWarning => nameof(GeneralServerErrorWarning);
        public string ErrorLoadingDataWarning => nameof(ErrorLoadingDataWarning);
        public string ErrorSendingDataWarning => nameof(ErrorSendingDataWarning);
        public string ErrorSendingPasswordWarning => nameof(ErrorSendingPasswordWarning);
        public string QuestionNotFoundWarning => nameof(QuestionNotFoundWarning);
        public string PlanNotFoundWarning => nameof(PlanNotFoundWarning);
        public string ServiceNotFoundWarning => nameof(ServiceNotFoundWarning);
        public string LandmarkNotFoundWarning => nameof(LandmarkNotFoundWarning);
        public string EventNotFoundWarning => nameof(EventNotFoundWarning);
        public string ArticleNotFoundWarning => nameof(ArticleNotFoundWarning);
        public string InvalidEmailValidationError => nameof(InvalidEmailValidationError);
        public string InvalidPhoneNumberValidationError => nameof(InvalidPhoneNumberValidationError);
        public string InvalidPasswordValidationError => nameof(InvalidPasswordValidationError);
        public string InvalidPasswordLengthValidationError => nameof(InvalidPasswordLengthValidationError);
        public string InvalidPasswordLengthMaxValidationError => nameof(InvalidPasswordLengthMaxValidationError);
        public string InvalidPasswordOnlyLatinDigitValidationError => nameof(InvalidPasswordOnlyLatinDigitValidationError);
        public string InvalidPasswordOneLatinDigitValidationError => nameof(InvalidPasswordOneLatinDigitValidationError);
        public string RequiredFieldValidationError => nameof(RequiredFieldValidationError);
    }

    /// <summary>
    /// Serves Items page by page as the content API would, and counts the requests.
    /// </summary>
    public class PagedContentService : IContentService
    {
        /// <summary>
        /// Static, so a test fills Items and reads Requests on the same instance that the app
        /// resolves.
        /// </summary>
        public static List<string> Items = new List<string>();
        public static int Requests;

        public Task<ContentList<T>> GetAllAsync<T>(string route, int? page = null, int? count = null, string orderBy = null, string eventPeriod = null,
            bool includeDescription = false, bool includeMetadata = true, string excludeMetadata = null, List<(string Name, object Value)> parameters = null,
            CacheMode cacheMode = CacheMode.Default, CancellationToken cancellationToken = default)
        {
            Requests++;
            // Slices Items the way the API pages. For example, with 7 items, page 2 and count 3,
            // it skips 3 and takes 3, so items 4 to 6 come back with Total 7.
            var list = Items.Skip((page.Value - 1) * count.Value).Take(count.Value).Select(x => new Content<T> { Title = x }).ToList();
            return Task.FromResult(new ContentList<T> { List = list, Page = page.Value, Total = Items.Count });
        }

        /// <summary>
        /// The remaining content calls throw, so a test that reaches them fails.
        /// </summary>
        public Task<Content<T>> GetAsync<T>(string route, CacheMode cacheMode = CacheMode.Default, CancellationToken cancellationToken = default) => throw new NotSupportedException();

        public Task<Content<T>> GetByIdAsync<T>(string route, long id, CacheMode cacheMode = CacheMode.Default, CancellationToken cancellationToken = default) => throw new NotSupportedException();

        public Task<Content<T>> GetByExternalId<T>(string route, long externalId, CacheMode cacheMode = CacheMode.Default, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    }

    public class NoRequestHandler : IRequestHandler
    {
        public Task<HttpResponseMessage> MakeRequestAsync(HttpRequestMessageBuilder request, AuthenticationType authenticationType, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    }

    /// <summary>
    /// Answers the identity server's requests with the reply a test sets, keeping each form sent.
    /// </summary>
    public class TokenServer : HttpMessageHandler
    {
        /// <summary>
        /// Must be set by the test before any token request, since it is called for every request.
        /// </summary>
        public static Func<Dictionary<string, string>, HttpResponseMessage> Reply;
        public static List<Dictionary<string, string>> Forms = new List<Dictionary<string, string>>();

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Splits the form body on '&' and '=' and turns '+' into a space before unescaping.
            // For example, "grant_type=password&username=a+b" gives grant_type "password" and
            // username "a b".
            var form = (await request.Content.ReadAsStringAsync()).Split('&')
                .Select(x => x.Split('=')).ToDictionary(x => x[0], x => Uri.UnescapeDataString(x[1].Replace('+', ' ')));
            // Adds the request path under "path" so Reply can tell the endpoints apart; this
            // replaces any form field with that name.
            form["path"] = request.RequestUri.AbsolutePath;
            Forms.Add(form);
            var response = Reply(form);
            // Attaches the request so code reading response.RequestMessage sees what was sent.
            response.RequestMessage = request;
            return response;
        }
    }
}
