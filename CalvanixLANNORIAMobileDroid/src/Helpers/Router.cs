/*
 * Central navigation for one activity. It pushes or replaces fragments in the single
 * fragmentContainer, maps navigation-drawer items to screens, and opens links of several schemes.
 * Every fragment shown through Add or Replace first passes through SetArguments, which adds the
 * username and a reference back to this router. Links in the app's own scheme are resolved through
 * a lazily built route table, while intent, market and http links are handed to other activities.
 * A link that cannot be opened ends in a snackbar offering to copy it. SwitchMainUser reverts to
 * the main account and then relaunches the activity through RestartActivity.
 */
using Android.Net;
using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;
using Google.Android.Material.Navigation;
using Google.Android.Material.Snackbar;
using Java.Net;
using System;
using Calvanix.LANNORIA.Mobile.Droid.Fragments;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Helpers;
using Uri = Android.Net.Uri;

namespace Calvanix.LANNORIA.Mobile.Droid.Helpers
{
    public class Router
    {
        /// <summary>
        /// Log tag used by SwitchMainUser.
        /// </summary>
        private static readonly string TAG = "Router";
        public FragmentActivity Activity { get; }

        public FragmentManager SupportFragmentManager { get; }

        public NavigationView NavigationView { get; }

        /// <summary>
        /// The drawer item that is checked right now, kept so Replace(IMenuItem) can uncheck it
        /// when another item is chosen.
        /// </summary>
        public IMenuItem CurrentMenuItem { get; private set; }

        public Snackbar Snackbar { get; set; }

        /// <summary>
        /// Read once in the constructor, so later changes to Settings do not reach it.
        /// </summary>
        public String Username { get; }

        public Lazy<Routes> Routes { get; }
        
        public Router(FragmentActivity activity, FragmentManager supportFragmentManager, NavigationView navigationView)
        {
            Activity = activity;
            SupportFragmentManager = supportFragmentManager;
            NavigationView = navigationView;
            // With no authorization, Username is null. Otherwise CurrentUsername wins when
            // present, falling back to the authorized account's Username. For example, if a linked
            // number is selected, that number is used instead of the main login.
            Username = Settings.Authorization.IsPresent() ? (Settings.CurrentUsername.IsPresent() ? Settings.CurrentUsername : Settings.Authorization.Username) : null;

            // The table is built on the first read of Routes.Value. The paths tariffs, tariff,
            // services and service are each mapped twice, GuestOnly and UserOnly, to different
            // fragments. The table receives Username along with these accessibility flags.
            Routes = new Lazy<Routes>(
                () =>
                {
                    return new Routes(Username)
                        .MapRoute<SupportFragment>("questionAnswers", RouteAccessibility.Always)
                        .MapRoute<QuestionFragment>("questionAnswer", RouteAccessibility.Always)
                        .MapRoute<GuestPlanListFragment>("tariffs", RouteAccessibility.GuestOnly)
                        .MapRoute<UserPlanListFragment>("tariffs", RouteAccessibility.UserOnly)
                        .MapRoute<GuestPlanFragment>("tariff", RouteAccessibility.GuestOnly)
                        .MapRoute<UserPlanFragment>("tariff", RouteAccessibility.UserOnly)
                        .MapRoute<GuestServiceCategoryListFragment>("services", RouteAccessibility.GuestOnly)
                        .MapRoute<UserServiceListFragment>("services", RouteAccessibility.UserOnly)
                        .MapRoute<GuestServiceFragment>("service", RouteAccessibility.GuestOnly)
                        .MapRoute<UserServiceFragment>("service", RouteAccessibility.UserOnly)
                        .MapRoute<TermsOfUseFragment>("termsOfUse", RouteAccessibility.Always)
                        .MapRoute<TerminalsMapFragment>("terminals", RouteAccessibility.Always)
                        .MapRoute<RetailStoresMapFragment>("sales", RouteAccessibility.Always)
                        .MapRoute<EventsFragment>("events", RouteAccessibility.Always)
                        .MapRoute<EventFragment>("event", RouteAccessibility.Always)
                        .MapRoute<FeedbackFragment>("feedbackForm", RouteAccessibility.Always)
                        .MapRoute<CoverageMapFragment>("map", RouteAccessibility.Always)
                        .MapRoute<PaymentFragment>("payment", RouteAccessibility.Always)
                        .MapRoute<AccountListFragment>("accounts", RouteAccessibility.Always)
                        .MapRoute<DetailsBillCategoriesFragment>("detailsBillCategories", RouteAccessibility.Always);
                });
        }

        /// <summary>
        /// Creates a fresh fragment with the given bundle as its arguments and pushes it through
        /// Add(RoutableFragment).
        /// </summary>
        public void Add<TFragment>(Bundle bundle = null)
            where TFragment : RoutableFragment, new()
        {
            var fragment = new TFragment
            {
                Arguments = bundle
            };
            Add(fragment);
        }

        public void Add(RoutableFragment fragment)
        {
            // Runs before the transaction so the fragment already carries its username argument
            // and Router when the manager starts it.
            SetArguments(fragment);

            // Adds on top of whatever the container holds and records a back-stack entry, so Back
            // removes this fragment and reveals the previous one.
            SupportFragmentManager
                .BeginTransaction()
                .Add(Resource.Id.fragmentContainer, fragment)
                .AddToBackStack(null)
                .Commit();
        }

        public void Replace(int menuItemId)
        {
            var menuItem = NavigationView.Menu.FindItem(menuItemId);
            Replace(menuItem);
        }

        public void Replace(IMenuItem menuItem)
        {
            // Keeps only one drawer item checked: the previous one is cleared before the new one
            // is made checkable and checked.
            if (CurrentMenuItem != null)
                CurrentMenuItem.SetChecked(false);

            menuItem.SetCheckable(true).SetChecked(true);
            CurrentMenuItem = menuItem;
            
            // Each listed menu id opens exactly one screen. An unlisted id still becomes the
            // checked item, but no navigation happens.
            switch (menuItem.ItemId)
            {
                case Resource.Id.menu_guest_login:
                    Replace<AuthorizationFragment>();
                    break;

                case Resource.Id.menu_common_home:
                    Replace<HomeFragment>();
                    break;

                case Resource.Id.menu_user_profile:
                    Replace<ProfileFragment>();
                    break;
                case Resource.Id.menu_guest_plans:
                    Replace<GuestPlanListFragment>();
                    break;

                case Resource.Id.menu_user_plans:
                    Replace<UserPlanListFragment>();
                    break;
                case Resource.Id.menu_guest_services:
                    Replace<GuestServiceCategoryListFragment>();
                    break;

                case Resource.Id.menu_user_services:
                    Replace<UserServiceListFragment>();
                    break;

                case Resource.Id.menu_common_payment:
                    Replace<PaymentFragment>();
                    break;

                case Resource.Id.menu_retail_stores:
                    Replace<RetailStoresMapFragment>();
                    break;

                case Resource.Id.menu_common_map:
                    Replace<CoverageMapFragment>();
                    break;

                case Resource.Id.menu_common_news:
                    Replace<CompanyNewsFragment>();
                    break;

                case Resource.Id.menu_common_about:
                    Replace<AboutCrimeaFragment>();
                    break;
                    
                case Resource.Id.menu_common_support:
                    Replace<SupportFragment>();
                    break;

                case Resource.Id.menu_user_accounts:
                    Replace<AccountListFragment>();
                    break;
                
                case Resource.Id.menu_common_feedback_form:
                    Replace<FeedbackFragment>();
                    break;
                    
                default:
                    break;
            }
        }

        /// <summary>
        /// Creates a fresh fragment with the given bundle as its arguments and hands it to
        /// Replace(RoutableFragment).
        /// </summary>
        public void Replace<TFragment>(Bundle bundle = null)
            where TFragment : RoutableFragment, new()
        {
            var fragment = new TFragment
            {
                Arguments = bundle
            };
            Replace(fragment);
        }

        public void Replace(RoutableFragment fragment)
        {
            SetArguments(fragment);

            // A null name with the inclusive flag pops the entire back stack, so a drawer choice
            // starts from an empty history. The replacement is not added to the back stack either.
            SupportFragmentManager.PopBackStack(null, FragmentManager.PopBackStackInclusive);
            SupportFragmentManager
                .BeginTransaction()
                .Replace(Resource.Id.fragmentContainer, fragment)
                .Commit();
        }

        public void Open(string url)
        {
            // A missing url shows an indefinite snackbar whose text depends on connectivity. With
            // a connection it reports invalid transfer data; without one it reports no internet
            // connection.
            if (url.IsMissing())
            {
                new SnackbarBuilder()
                    .SetText(Plugin.Connectivity.CrossConnectivity.Current.IsConnected ? Resource.String.error_invalid_transfer_data : Resource.String.error_no_internet_connection)
                    .SetDuration(Snackbar.LengthIndefinite)
                    .Show();
                return;
            }

            // Surrounding whitespace is trimmed before parsing.
            Open(Uri.Parse(url.Trim()));
        }

        public void Open(Uri url)
        {
            var urlAsString = url.ToString();

            try
            {
                // Each case either returns after navigating or throws. Any exception, and any
                // unlisted scheme, falls through to the invalid-link snackbar below.
                switch (url.Scheme)
                {
                    case "volnaapp":
                        {
                            // The whole url text is matched, not just its path.
                            var fragment = Routes.Value.MatchRoute(urlAsString);

                            if (fragment != null)
                            {
                                Add(fragment);
                                return;
                            }

                            // Thrown only to reach the shared catch and the snackbar when no route
                            // matches.
                            throw new Android.Content.ActivityNotFoundException(urlAsString);
                        }
                        
                    case "intent":
                        {
                            var intent = Android.Content.Intent.ParseUri(urlAsString, Android.Content.IntentUriType.Scheme);
                            // Adding the browsable category and clearing the component and
                            // selector means the parsed intent can only be resolved by its action,
                            // data and categories, never aimed at a named component.
                            intent.AddCategory(Android.Content.Intent.CategoryBrowsable);
                            intent.SetComponent(null);
                            intent.SetSelector(null);

                            if (intent.ResolveActivity(Activity.PackageManager) != null)
                            {
                                Activity.StartActivity(intent);
                                return;
                            }

                            // When no activity handles the intent, its browser_fallback_url extra,
                            // if present, is opened as a view intent instead.
                            var fallbackUrlAsString = intent.GetStringExtra("browser_fallback_url");

                            if (fallbackUrlAsString != null)
                            {
                                Activity.StartActivity(new Android.Content.Intent(Android.Content.Intent.ActionView, Uri.Parse(fallbackUrlAsString)));
                                return;
                            }

                            throw new Android.Content.ActivityNotFoundException(urlAsString);
                        }

                    case "market":
                        {
                            // Only the package named by the parsed uri's id is used, rebuilt as a
                            // market details link for that package.
                            var intent = Android.Content.Intent.ParseUri(urlAsString, Android.Content.IntentUriType.Scheme);

                            var marketIntent = new Android.Content.Intent(Android.Content.Intent.ActionView).SetData(Uri.Parse($"market://details?id={intent.Data.GetQueryParameter("id")}"));

                            if (marketIntent.ResolveActivity(Activity.PackageManager) != null)
                            {
                                Activity.StartActivity(marketIntent);
                                return;
                            }

                            throw new Android.Content.ActivityNotFoundException(urlAsString);
                        }
                        
                    case "http":
                    case "https":
                        // No ResolveActivity check is made here. If nothing handles the link,
                        // StartActivity throws ActivityNotFoundException and the snackbar is
                        // shown.
                        Activity.StartActivity(new Android.Content.Intent(Android.Content.Intent.ActionView, url));
                        return;
                    default:
                        break;
                }
            }
            catch (Android.Content.ActivityNotFoundException)
            {
                // Do nothing
            }
            catch (URISyntaxException)
            {
                // Do nothing
            }
            catch
            {
                // Do nothing
            }

            // Reached after every failure. Its action copies the full url text to the clipboard as
            // plain text and confirms with a second snackbar.
            new SnackbarBuilder()
                .SetText(Resource.String.error_invalid_link)
                .SetAction("Скопировать", () =>
                {
                    var clipboard = (Android.Content.ClipboardManager)Activity.GetSystemService(Android.Content.Context.ClipboardService);
                    clipboard.PrimaryClip = Android.Content.ClipData.NewPlainText("", urlAsString);
                    new SnackbarBuilder().SetText("Ссылка скопирована").Show();
                })
                .Show();
        }

        public void RestartActivity(string route = null)
        {
            // Reuses the intent that launched the activity, so its existing extras carry over to
            // the new instance.
            var intent = Activity.Intent;
            
            if (route.IsPresent())
            {
                intent.PutExtra("route", route);
            }

            // Finishing first and then starting the same intent relaunches the activity.
            Activity.Finish();
            Activity.StartActivity(intent);
        }

        public void SwitchMainUser()
        {
            // Both logins are captured before Settings are overwritten, so the dialog can name
            // both the main number and the number that was selected.
            var mainLogin = Settings.Authorization?.Username;
            var secondaryLogin = Settings.CurrentUsername;
            LogHelper.D(TAG, $"currentUsername = {Settings.CurrentUsername}");
            // Reverts to the main account: the selected username becomes the authorized one and
            // the current user becomes MainUser.
            Settings.CurrentUsername = Settings.Authorization?.Username;
            Settings.CurrentUser = Settings.MainUser;

            // The dialog's button restarts the activity without a route.
            DialogBuilder.ShowDialogOneButtonOK("Ошибка", $"У номера {mainLogin.ToString(default(StringFormat))} отсутствует право управление номером\n {secondaryLogin.ToString(default(StringFormat))}.\nВозможно на номере\n {secondaryLogin.ToString(default(StringFormat))} изменился пароль. В таком случае, пожалуйста, выполните привязку номера\n {secondaryLogin.ToString(default(StringFormat))} повторно.",
                Activity.GetString(Resource.String.message_title), (sender, args) => RestartActivity());
        }
        
        private void SetArguments(RoutableFragment fragment)
        {
            // The fragment's existing Arguments are passed to a new BundleBuilder with username
            // added. Router is set so the fragment can navigate further.
            fragment.Arguments = new BundleBuilder(fragment.Arguments)
                .PutString("username", Username);
            fragment.Router = this;
        }

        public bool CheckCurrentFragment(RoutableFragment fragment)
        {
            var currentFragment = SupportFragmentManager.FindFragmentById(Resource.Id.fragmentContainer);
            // True when the fragment in the container has the given fragment's type or a type
            // derived from it; only types are compared, not instances.
            return fragment.GetType().IsAssignableFrom(currentFragment.GetType());
        }
    }
}
