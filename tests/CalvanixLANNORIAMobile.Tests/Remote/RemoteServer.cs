using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Calvanix.LANNORIA.Mobile.Helpers;
using Calvanix.LANNORIA.Mobile.Interfaces;
using Calvanix.LANNORIA.Mobile.Services;
using Calvanix.LANNORIA.Mobile.Services.MiddleApi;
using Xunit;
using Xunit.Abstractions;

[assembly: TestCollectionOrderer("CalvanixLANNORIAMobile.Tests.Remote.CoreTestsFirst", "CalvanixLANNORIAMobile.Tests")]

namespace CalvanixLANNORIAMobile.Tests.Remote
{
    /// <summary>
    /// The stand-in server (stubs/MiddleApi) in this process on a free loopback port. The app is
    /// pointed at it before anything reads AppBuildSettings.
    /// </summary>
    public static class RemoteServer
    {
        private static WebApplication _app;

        public static string Url { get; private set; }

        /// <summary>
        /// The server's data as the requests have left it.
        /// </summary>
        public static MiddleApi.Store Store => (MiddleApi.Store)_app.Services.GetService(typeof(MiddleApi.Store));

        [ModuleInitializer]
        internal static void Initialize()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
            listener.Stop();
            Environment.SetEnvironmentVariable("CALVANIX_SERVER_URL", Url);
        }

        /// <summary>
        /// Starts the server again on the same address with the seed's data.
        /// </summary>
        public static void Restart()
        {
            lock (typeof(RemoteServer))
            {
                // Off the phone's main thread: its loop does not run while this waits.
                Task.Run(async () =>
                {
                    await (_app?.StopAsync() ?? Task.CompletedTask);
                    _app = MiddleApi.Program.Create(new[] { "--urls", Url });
                    await _app.StartAsync();
                }).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Takes the server down, as when the phone cannot reach it; Restart brings it back.
        /// </summary>
        public static void Stop()
        {
            lock (typeof(RemoteServer))
            {
                // Off the app's main thread, whose loop the stop would otherwise wait on.
                var app = _app;
                _app = null;
                if (app != null)
                    Task.Run(() => app.StopAsync()).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Starts the server once and registers the app's remote services as MainApplication does,
        /// with no one signed in.
        /// </summary>
        public static void Use()
        {
            lock (typeof(RemoteServer))
            {
                if (_app == null)
                {
                    _app = MiddleApi.Program.Create(new[] { "--urls", Url });
                    _app.StartAsync().GetAwaiter().GetResult();
                }
            }
            ServiceLocator.Instance.Register<HttpMessageHandler, Network>();
            ServiceLocator.Instance.Register<IRequestHandler, RequestHandler>();
            ServiceLocator.Instance.Register<IStorageService, SQLiteStorageService>();
            ServiceLocator.Instance.Register<IContentService, ContentService>();
            ServiceLocator.Instance.Register<IAccountService, AccountService>();
            ServiceLocator.Instance.Register<IAuthorizationService, AuthorizationService>();
            Settings.Authorization = null;
            Settings.ClearUserSettings();
        }
    }

    /// <summary>
    /// The phone's network, which a test can take down.
    /// </summary>
    public class Network : DelegatingHandler
    {
        public static bool Offline;

        public Network() : base(new HttpClientHandler())
        {
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            return Offline ? throw new HttpRequestException("No network") : base.SendAsync(request, cancellationToken);
        }
    }

    /// <summary>
    /// The tests with the core's fakes run before those that register the real services over them.
    /// </summary>
    public class CoreTestsFirst : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            return testCollections.OrderBy(x => !x.DisplayName.Contains(".Core."));
        }
    }
}
