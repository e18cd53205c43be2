/*
 * Main screen with a side navigation drawer. It builds the drawer for a logged-in user or a guest,
 * and sends menu picks, deep-link routes and back presses to fragments through a lazily created
 * Router. OnCreate fixes the order: find the views, clear stored login for a non-remembered splash
 * launch, inflate the menu, wire events, then show the first screen. The default drawer item
 * depends on Router.Username: index 0 when a username is present, 1 otherwise. Activity start and
 * stop are reported to the shared metric service.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.View;
using AndroidX.DrawerLayout.Widget;
using Google.Android.Material.Navigation;
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Calvanix.LANNORIA.Mobile.Droid.Fragments;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.Droid.Views;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Helpers;
using Calvanix.LANNORIA.Mobile.ViewModels;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Calvanix.LANNORIA.Mobile.Droid
{
    using Settings = Calvanix.LANNORIA.Mobile.Helpers.Settings;

    [Activity(Label = "@string/app_name", MainLauncher = false, TaskAffinity = "", Theme = "@style/AppTheme", LaunchMode = LaunchMode.SingleTask, WindowSoftInputMode = SoftInput.StateAlwaysHidden)]
    public class NavigationDrawerActivity : BaseActivity, Helpers.IRoutableActivity
    {
        private Router _router;
        /// <summary>
        /// Built on first access with _navigationView, so it must not be read before OnCreate
        /// assigns that field. The first read happens in InflateNavigationView.
        /// </summary>
        public Router Router { get => _router ?? (_router = new Router(this, SupportFragmentManager, _navigationView)); set => _router = value; }
        protected override int LayoutResource => Resource.Layout.NavigationDrawerLayout;

        private DrawerLayout _drawerLayout;
        private NavigationView _navigationView;

        private ActionBarHomeButton _supportActionBarHomeButton;
        private Toolbar _supportActionBar;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            _drawerLayout = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);
            _navigationView = FindViewById<NavigationView>(Resource.Id.navigation_view);
            
            // Runs before the menu and content are inflated, so both see the login state after any
            // clearing.
            LogoutIfAutomaticLoginDisabled(savedInstanceState);
            InflateNavigationView();

            // The logout item never routes. Every other item replaces the content with its
            // fragment and then closes the drawer.
            _navigationView.NavigationItemSelected += async (s, e) =>
            {
                if (e.MenuItem.ItemId == Resource.Id.item_logout)
                {
                    await LogoutAsync();
                }
                else
                {
                    Router.Replace(e.MenuItem);
                    _drawerLayout.CloseDrawer(GravityCompat.Start);
                }
            };

            _drawerLayout.DrawerStateChanged += (s, e) =>
            {
                // Hides the keyboard only when a closed drawer starts being dragged, not on other
                // state changes.
                if (e.NewState == DrawerLayout.StateDragging && !_drawerLayout.IsDrawerOpen(GravityCompat.Start))
                {
                    AndroidUtilities.HideSoftInput();
                }
            };

            // Comes last because its fallback picks an item from the menu inflated above.
            InflateContent(savedInstanceState);
        }

        protected override void OnStart()
        {
            base.OnStart();
            // Reported on each activity start and stop, so coming back from the background counts
            // again.
            MainApplication.MetricService.RegisterAppStart();
        }

        protected override void OnStop()
        {
            base.OnStop();
            MainApplication.MetricService.RegisterAppClose();
        }

        private void InflateNavigationView()
        {
            // A present username gives the user menu with a phone-formatted title and a
            // non-checkable logout entry. Otherwise the guest menu is shown, with a logo that
            // leads home.
            if (Router.Username.IsPresent())
            {
                var username = Router.Username;
                var personalName = Settings.MainUser?.PersonalName;

                _navigationView.InflateMenu(Resource.Menu.menu_drawer_user);
                _navigationView.Menu.FindItem(Resource.Id.item_logout)?.SetCheckable(false);
                _navigationView.InflateHeaderView(Resource.Layout.DrawerHeaderLayout_User).FindViewById<TextView>(Resource.Id.tv_title).Text = username?.ToString(Mobile.Extensions.StringFormat.TelephoneNumber);
            }
            else
            {
                _navigationView.InflateMenu(Resource.Menu.menu_drawer);
                _navigationView.InflateHeaderView(Resource.Layout.DrawerHeaderLayout).FindViewById<View>(Resource.Id.btn_logo).Click += LogoView_Click;
            }
        }
        
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                _supportActionBarHomeButton.OnClick();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Each stage consumes the press and stops: an open drawer closes, an expanded action view
        /// collapses, then the fragment back stack pops. Only when nothing pops does it finish on
        /// the home or profile screen. On any other screen it jumps to the default drawer item, so
        /// back lands on a main screen before leaving.
        /// </summary>
        public override void OnBackPressed()
        {
            if (_drawerLayout.IsDrawerOpen(GravityCompat.Start))
            {
                _drawerLayout.CloseDrawer(GravityCompat.Start);
                return;
            }

            if (SupportActionBar?.CollapseActionView() == true)
            {
                return;
            }

            if (!SupportFragmentManager.PopBackStackImmediate())
            {
                var currentFragment = Router.SupportFragmentManager.FindFragmentById(Resource.Id.fragmentContainer);

                if (currentFragment is HomeFragment || currentFragment is ProfileFragment)
                {
                    // FinishAfterTransition needs API 21; older versions finish plainly.
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                    {
                        FinishAfterTransition();
                    }
                    else
                    {
                        Finish();
                    }
                }
                else
                {
                    Router.Replace(_navigationView.Menu.GetItem(Router.Username.IsPresent() ? 0 : 1));
                }
            }
        }

        private void InflateContent(Bundle savedInstanceState)
        {
            // The route extra is removed before matching, so a later read of the intent does not
            // replay it. A route that matches no fragment falls through to the default screen.
            var route = Intent.GetStringExtra("route");
            if (route.IsPresent())
            {
                Intent.RemoveExtra("route");
                var fragment = Router.Routes.Value.MatchRoute(route);

                if (fragment is object)
                {
                    Router.Replace(fragment);
                    return;
                }
            }

            // After recreation the fragment manager brings back the shown fragment, so the default
            // is set only on a fresh start.
            if (savedInstanceState is null)
            {
                Router.Replace(_navigationView.Menu.GetItem(Router.Username.IsPresent() ? 0 : 1));
            }
        }

        private void LogoutIfAutomaticLoginDisabled(Bundle savedInstanceState)
        {
            // Removed before any check so it is read once. Login data is cleared only on a fresh
            // launch from SplashActivity, when the remember flag is off and an authorization
            // exists.
            var source = Intent.GetStringExtra("source");

            Intent.RemoveExtra("source");

            if (savedInstanceState is object)
            {
                return;
            }

            if (source != nameof(SplashActivity) || Settings.RememberMainUser)
            {
                return;
            }

            if (Settings.Authorization is null)
            {
                return;
            }

            Settings.Authorization = null;
            Settings.MainUser = null;
            Settings.CurrentUser = null;
            Settings.CurrentUsername = null;
            Settings.Email = null;
        }

        /// <summary>
        /// Shows a progress dialog while the view model logs out, then has the router restart the
        /// activity. Any exception is caught and shown as a snackbar only when the view model
        /// recorded a message; otherwise nothing is shown. The dialog is dismissed in every case.
        /// </summary>
        public async Task LogoutAsync()
        {
            var authorizationViewModel = new AuthorizationViewModel();

            var progressDialog = AndroidUtilities.ShowProgressDialog();

            try
            {
                await authorizationViewModel.LogoutAsync();

                Router.RestartActivity();
            }
            catch (Exception)
            {
                if (authorizationViewModel.ExceptionThrown.IsPresent())
                {
                    new SnackbarBuilder().SetText(authorizationViewModel.ExceptionThrown).Show();
                }
            }
            finally
            {
                progressDialog.Dismiss();
            }
        }
        
        private void LogoView_Click(object sender, EventArgs e)
        {
            // Replaces the content only if home is not already shown, but closes the drawer either
            // way.
            if (!(SupportFragmentManager.FindFragmentById(Resource.Id.fragmentContainer) is HomeFragment))
            {
                Router.Replace(Resource.Id.menu_common_home);
            }

            _drawerLayout.CloseDrawer(GravityCompat.Start);
        }

        public override void SetSupportActionBar(Toolbar supportActionBar)
        {
            // Setting the same toolbar again does nothing, so the home button is not resynced.
            if (_supportActionBar == supportActionBar)
            {
                return;
            }

            base.SetSupportActionBar(supportActionBar);
            SupportActionBar.SetDisplayShowTitleEnabled(false);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);

            // Created once and tied to the drawer, then resynced for every new toolbar.
            // OnOptionsItemSelected sends the home action to it.
            if (_supportActionBarHomeButton is null)
            {
                _supportActionBarHomeButton = new ActionBarHomeButton(this, _drawerLayout);
            }

            _supportActionBarHomeButton.SyncState();
            _supportActionBar = supportActionBar;
        }
    }
}
