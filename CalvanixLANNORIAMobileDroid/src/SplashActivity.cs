using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.AppCompat.App;
using Calvanix.LANNORIA.Mobile.Extensions;

namespace Calvanix.LANNORIA.Mobile.Droid
{
    /// <summary>
    /// The launcher: opens NavigationDrawerActivity with its own name as "source" and hands on a
    /// "route" it was given, then finishes.
    /// </summary>
    [Activity(Label = "@string/app_name", MainLauncher = true, Theme = "@style/AppTheme")]
    public class SplashActivity : AppCompatActivity
    {
        /// <summary>
        /// Bool extra; true starts the app in a new task in place of a running one, so it opens on
        /// the number stored before the start.
        /// </summary>
        public const string EXTRA_RUN_APP_WITH_FLAG_CLEAR_TASK = "EXTRA_RUN_APP_WITH_FLAG_CLEAR_TASK";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var intent = new Intent(this, typeof(NavigationDrawerActivity));
            intent.PutExtra("source", nameof(SplashActivity));

            var route = Intent.GetStringExtra("route");
            if (route.IsPresent())
                intent.PutExtra("route", route);

            if (Intent.GetBooleanExtra(EXTRA_RUN_APP_WITH_FLAG_CLEAR_TASK, false))
                intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);

            StartActivity(intent);
            Finish();
        }
    }
}
