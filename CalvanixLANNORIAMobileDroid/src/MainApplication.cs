/*
 * Sets up the Android process: on creation the application registers itself for activity lifecycle
 * callbacks, maps service interfaces to implementations in the shared service locator, sets the
 * locale, initializes the shared App, creates the MetricService and installs a default font.
 * Services are registered before App.Initialize and MetricService run. Afterwards the lifecycle
 * callbacks keep CrossCurrentActivity pointing at the activity that most recently came forward,
 * and flush the HTTP response cache whenever any activity stops.
 */
using System;
using System.Linq;
using System.Net.Http;
using Android.App;
using Android.Net.Http;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Calligraphy;
using Java.Security;
using Java.Util;
using Plugin.CurrentActivity;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.Droid.Services;
using Calvanix.LANNORIA.Mobile.Helpers;
using Calvanix.LANNORIA.Mobile.Services;
using Calvanix.LANNORIA.Mobile.Services.MiddleApi;
using Xamarin.Android.Net;
using Application = Android.App.Application;
using IAuthorizationService = Calvanix.LANNORIA.Mobile.Interfaces.IAuthorizationService;

namespace Calvanix.LANNORIA.Mobile.Droid
{
    [Application]
    public class MainApplication : Application,
        IActivityLifecycleCallbacks
    {
        /// <summary>
        /// Log tag for this class, so it reads "MainApplication".
        /// </summary>
        private static readonly string TAG = nameof(MainApplication);

        /// <summary>
        /// Stays null until OnCreate assigns it.
        /// </summary>
        public static MetricService MetricService { get; private set; }
        
        /// <summary>
        /// Xamarin.Android needs this JNI handle constructor to wrap the Java-side application
        /// object, so it logs before OnCreate runs.
        /// </summary>
        public MainApplication(IntPtr handle, JniHandleOwnership transer)
            : base(handle, transer)
        {
            Log.Info(TAG, "Start Application Tidewater");
        }

        public override void OnCreate()
        {
            base.OnCreate();

            // Registered in the application's OnCreate, before any activity exists, so every
            // activity's lifecycle reaches these callbacks.
            RegisterActivityLifecycleCallbacks(this);

            RegisterServices();

            // The language is fixed here and does not depend on the device settings.
            var language = "RU";

            // When no available locale has a matching Language, a new Locale is built from the
            // same code instead.
            Resources.Configuration.Locale = Locale.GetAvailableLocales().FirstOrDefault(x => x.Language == language) ??
                                             new Locale(language);

            // Runs after the services are registered and the locale is set.
            App.Initialize();

            // Built with this application as its argument and stored in the static property for
            // use from elsewhere.
            MetricService = new MetricService(this);

            // Views inflated after this use the bundled regular font unless their fontPath
            // attribute names another font.
            CalligraphyConfig.InitDefault(new CalligraphyConfig.Builder()
                .SetDefaultFontPath("fonts/mint_regular.otf")
                .SetFontAttrId(Resource.Attribute.fontPath)
                .DisableCustomViewInflation()
                .Build());
        }

        public override void OnTerminate()
        {
            base.OnTerminate();
            // Undoes the registration made in OnCreate; Android does not call OnTerminate on
            // production devices, so this cleanup cannot be relied on.
            UnregisterActivityLifecycleCallbacks(this);
        }

        public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
        {
            CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivityDestroyed(Activity activity)
        {
        }

        public void OnActivityPaused(Activity activity)
        {
        }

        public void OnActivityResumed(Activity activity)
        {
            CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
        }

        public void OnActivityStarted(Activity activity)
        {
            // Created, started and resumed all set the current activity, so it follows whichever
            // activity most recently came forward.
            CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivityStopped(Activity activity)
        {
            // Writes cached HTTP responses out whenever any activity stops; the null check skips
            // this when no response cache is installed.
            HttpResponseCache.Installed?.Flush();
        }

        /// <summary>
        /// Binds each interface to a concrete type in the shared ServiceLocator; the HTTP handler
        /// type is chosen by API level.
        /// </summary>
        private void RegisterServices()
        {
            ServiceLocator.Instance.Register<Interfaces.IStringResources, AndroidStringResources>();

            //Register HttpMessageHandler
            if (Build.VERSION.SdkInt > BuildVersionCodes.Lollipop)
            {
                // Above Lollipop, for example API 22, the standard AndroidClientHandler is used.
                ServiceLocator.Instance.Register<HttpMessageHandler, AndroidClientHandler>();
            }
            else if (Build.VERSION.SdkInt == BuildVersionCodes.Lollipop)
            {
                // Exactly Lollipop (API 21) gets its own handler type.
                ServiceLocator.Instance.Register<HttpMessageHandler, LollipopAndroidClientHandler>();
            }
            else
            {
                // Any level below Lollipop falls through to this handler.
                ServiceLocator.Instance.Register<HttpMessageHandler, PreLollipopAndroidClientHandler>();
            }

            ServiceLocator.Instance.Register<Interfaces.IRequestHandler, RequestHandler>();

            ServiceLocator.Instance.Register<Interfaces.IStorageService, SQLiteStorageService>();

            ServiceLocator.Instance.Register<Interfaces.IContentService, Mobile.Services.MiddleApi.ContentService>();
            ServiceLocator.Instance.Register<Interfaces.ILinkService, Mobile.Services.LinkService>();
            ServiceLocator.Instance.Register<Interfaces.IFeedbackService, FeedbackService>();
            ServiceLocator.Instance.Register<Interfaces.IAccountService, AccountService>();
            ServiceLocator.Instance.Register<IAuthorizationService, Mobile.Services.AuthorizationService>();

            //Register no exists services in Universal Project
            ServiceLocator.Instance.Register<Interfaces.ILocationService, GooglePlayLocationService>();
        }
    }
}
