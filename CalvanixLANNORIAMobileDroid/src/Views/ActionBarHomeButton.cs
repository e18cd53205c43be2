/*
 * Drives the action bar home button in an activity that has a navigation drawer. At the root of
 * the fragment back stack the button acts as the drawer toggle; deeper in the stack it shows a
 * back arrow and navigates back. The constructor wires an ActionBarDrawerToggle to the drawer,
 * refreshes the icon when the drawer opens or closes, and rebinds the support action bar to the
 * current fragment's toolbar after back stack changes. Callers route home-button presses to
 * OnClick and call SyncState when the icon must be refreshed.
 */
using System;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using AndroidX.DrawerLayout.Widget;
using Calvanix.LANNORIA.Mobile.Droid.Fragments;

namespace Calvanix.LANNORIA.Mobile.Droid.Views
{
    public class ActionBarHomeButton
    {
        private readonly AppCompatActivity _activity;
        private readonly DrawerLayout _drawerLayout;
        private readonly ActionBarDrawerToggle _actionBarDrawerToggle;

        public ActionBarHomeButton(AppCompatActivity activity, DrawerLayout drawerLayout)
        {
            _activity = activity;
            _drawerLayout = drawerLayout;

            // One local handler serves both the DrawerOpened and DrawerClosed events, so the icon
            // is resynced after either transition.
            void OnDrawerStateChanged(object s, EventArgs e)
            {
                SyncState();
            }

            _actionBarDrawerToggle = new ActionBarDrawerToggle(
                _activity,
                _drawerLayout,
                Mobile.Resource.String.drawer_open,
                Mobile.Resource.String.drawer_close)
            {
                DrawerIndicatorEnabled = true
            };
            // Registering the toggle as a drawer listener lets it animate its indicator while the
            // drawer slides.
            _drawerLayout.AddDrawerListener(_actionBarDrawerToggle);
            _drawerLayout.DrawerOpened += OnDrawerStateChanged;
            _drawerLayout.DrawerClosed += OnDrawerStateChanged;

            // Each fragment supplies its own toolbar; after the back stack changes, the action bar
            // is rebound to the fragment in fragmentContainer.
            _activity.SupportFragmentManager.BackStackChanged += (s, e) =>
            {
                var fragment = _activity.SupportFragmentManager.FindFragmentById(Mobile.Resource.Id.fragmentContainer) as RoutableFragment;
                // Fragments in the container that are not RoutableFragment leave the current
                // action bar as it is.
                if (fragment != null)
                    _activity.SetSupportActionBar(fragment.SupportActionBar);
            };
        }

        public void SyncState()
        {
            // At the root the toggle restores its drawer indicator; with any back stack entry the
            // back icon replaces it.
            if (_activity.SupportFragmentManager.BackStackEntryCount == 0)
            {
                _actionBarDrawerToggle.SyncState();
                return;
            }

            _activity.SupportActionBar.SetHomeAsUpIndicator(Mobile.Resource.Drawable.ic_action_back);
        }

        public void OnClick()
        {
            // An open drawer is always closed first; only with the drawer closed does the back
            // stack depth decide between opening the drawer and going back.
            if (_drawerLayout.IsDrawerOpen(AndroidX.Core.View.GravityCompat.Start))
                _drawerLayout.CloseDrawer(AndroidX.Core.View.GravityCompat.Start);
            else
            {
                if (_activity.SupportFragmentManager.BackStackEntryCount == 0)
                    _drawerLayout.OpenDrawer(AndroidX.Core.View.GravityCompat.Start);
                else
                    _activity.OnBackPressed();
            }
        }
    }
}
