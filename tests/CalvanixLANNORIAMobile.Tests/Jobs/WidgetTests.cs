/*
 * Places, configures and refreshes the app's three home-screen widget kinds through widget
 * commands and checks their rendered texts. The regular, small and large widgets each keep their
 * own chosen number, read from the same fake server. A failed refresh keeps the last data while
 * marking the time in an error colour. Dispose runs after each test to restore the network and
 * remove every placed widget, so no widget carries into the next test.
 */
using System;
using Android.Appwidget;
using Android.Content;
using Calvanix.LANNORIA.Mobile.Droid.Widget;
using Calvanix.LANNORIA.Mobile.Helpers;
using CalvanixLANNORIAMobile.Tests.Remote;
using Engine;
using Xunit;

namespace CalvanixLANNORIAMobile.Tests.Jobs
{
    [Collection(nameof(Phone))]
    public class WidgetTests : IDisposable
    {
        /// <summary>
        /// This is the colour of the last-update time after a failed refresh; a successful refresh
        /// shows the time in #FF9A0007 instead.
        /// </summary>
        private const string TimeInErrorColour = "(#FFE53935)";

        /// <summary>The user takes every widget off the home screen again.</summary>
        public void Dispose()
        {
            // The network goes back on first, since several tests leave it off.
            Phone.Do("network on");
            // The removal runs on the Android runtime, asking the widget manager for each
            // provider's ids and deleting every one.
            AndroidRuntime.Run(() =>
            {
                var manager = AppWidgetManager.GetInstance(AndroidRuntime.Application);
                foreach (var provider in new[] { typeof(AppWidget), typeof(AppWidgetSmall), typeof(AppWidgetLarge) })
                    foreach (var id in manager.GetAppWidgetIds(new ComponentName(AndroidRuntime.Application, Java.Lang.Class.FromType(provider))))
                        manager.DeleteAppWidgetId(id);
            });
        }

        [Fact]
        public void ConfiguringAWidgetOverALinkedNumbersProfileOffersTheMainNumberOnce()
        {
            Phone.SignIn();
            Phone.Do("menu menu_user_accounts", "row accountList 1", "widget AppWidget", "row account_list 0");
            // The widget is configured while a linked number's profile is open, and then the
            // server is changed before the refresh.
            AccountTests.Server(unlink: "9780000002");

            var screen = Phone.Do("tap refreshButton");
            // Splitting on the dialog marker gives two pieces only when exactly one dialog is
            // shown.
            Assert.Equal(2, screen.Split("== dialog").Length);
            Assert.Contains("toolbar_title AppCompatTextView \"+7 (978) 000-00-01\"", Phone.Do("tap btn_dialog_1"));
        }

        [Fact]
        public void RegularWidgetShowsTheBalanceOfItsNumberAndRefreshesOnItsButton()
        {
            Phone.SignIn();
            Phone.Do("widget AppWidget");
            // The first placement opens configuration, where row 0 picks the main number; placing
            // again shows the configured widget.
            var screen = Phone.Do("row account_list 0", "widget AppWidget");
            Assert.Contains("widgetUserNumber: +7 978 000-00-01", screen);
            Assert.Contains("widgetUserBalance: 350.75", screen);
            Assert.Contains("widgetListDiscountValueDefault1: По тарифу", screen);
            Assert.Contains("widgetListDiscountValue2: 5.0\n  widgetListDiscountUnit2: ГБ", screen);
            // Lowering package 2 to 800 makes the refreshed widget show it in MB, since it is
            // under 1024.
            RemoteServer.Store.Find(Phone.Number).PrepaidPackages[2]["remainingValue"] = 800;
            Assert.Contains("widgetListDiscountValue2: 800 \n  widgetListDiscountUnit2: МБ", Phone.Do("widget AppWidget tap refreshLayout"));
            // The time format is checked on the first widget dump, in the normal colour.
            Assert.Matches(@"lastUpdateDateTextView: \d\d\.\d\d\.\d\d \d\d:\d\d \(#FF9A0007\)", screen);

            // With the network off the refresh fails, the balance stays at its last value and the
            // time turns to the error colour.
            screen = Phone.Do("network off", "widget AppWidget tap refreshLayout");
            Assert.Contains("widgetUserBalance: 350.75", screen);
            Assert.Contains(TimeInErrorColour, screen);

            screen = Phone.Do("network on", "widget AppWidget tap refreshLayout");
            Assert.DoesNotContain(TimeInErrorColour, screen);

            Assert.Contains("== WidgetConfigActivity", Phone.Do("widget AppWidget tap widgetUserNameLayout"));
        }

        [Fact]
        public void SmallWidgetAsksToSignInThenShowsItsOwnChosenNumber()
        {
            var screen = Phone.Start().Execute("widget AppWidgetSmall");
            // As a guest the data layout is hidden and the sign-in layout is shown.
            Assert.Contains("appwidget_layout_data gone", screen);
            Assert.DoesNotContain("appwidget_layout_noauth gone", screen);

            Phone.SignIn();
            Phone.Do("widget AppWidget", "row account_list 0");
            screen = Phone.Do("widget AppWidgetSmall");
            Assert.Contains("appwidget_username: +79780000001", screen);
            Assert.Contains("appwidget_resource_amount_3: 120", screen);

            // The small widget's own account button picks the second number, while the regular
            // widget stays on the first.
            Phone.Do("widget AppWidgetSmall tap appwidget_account_btn", "row account_list 1");
            screen = Phone.Do("widget AppWidgetSmall");
            Assert.Contains("appwidget_username: +79780000002", screen);
            Assert.Contains("appwidget_balance: 120.40", screen);
            Assert.Contains("appwidget_resource_amount_3: 40", screen);
            Assert.Contains("widgetUserNumber: +7 978 000-00-01", Phone.Do("widget AppWidget"));
        }

        [Fact]
        public void LargeWidgetListsEveryLinkedNumberAndARowOpensTheAppOnIt()
        {
            Phone.SignIn();
            var screen = Phone.Do("widget AppWidgetLarge");
            Assert.Contains("adwl_list row: txt_name=+7(978)000-00-01, txt_line=Волна Старт, txt_balance=350.75", screen);
            Assert.Contains("adwl_list row: txt_name=+7(978)000-00-02, txt_line=Волна Смарт, txt_balance=120.40", screen);

            // A row opens the app on that number's profile.
            screen = Phone.Do("widget AppWidgetLarge row 1");
            Assert.Contains("toolbar_title AppCompatTextView \"+7 (978) 000-00-02\"", screen);
            Assert.Contains("balanceTextView AppCompatTextView \"120.40₽\"", screen);
        }

        [Fact]
        public void ConfigurationListsTheLinkedNumbersAndKeepsTheWidgetOnlyForASignedInUser()
        {
            var screen = Phone.Start().Execute("widget AppWidget");
            // A guest is not shown the configuration and no widget is rendered, so the placement
            // is not kept.
            Assert.DoesNotContain("WidgetConfigActivity", screen);
            Assert.DoesNotContain("== widget AppWidget", screen);

            Phone.SignIn();
            screen = Phone.Do("widget AppWidget");
            Assert.Contains("== WidgetConfigActivity", screen);
            Assert.Contains("phoneTextView AppCompatTextView \"+7 (978) 000-00-01\"", screen);
            Assert.Contains("phoneTextView AppCompatTextView \"+7 (978) 000-00-02\"", screen);

            screen = Phone.Do("row account_list 1", "widget AppWidget");
            Assert.Contains("== NavigationDrawerActivity", screen);
            Assert.Contains("widgetUserNumber: +7 978 000-00-02", screen);
            Assert.Contains("widgetUserBalance: 120.40", screen);
        }

        [Fact]
        public void WidgetNumberNoLongerLinkedFallsBackToTheSignedInNumber()
        {
            Phone.SignIn();
            Phone.Do("widget AppWidget", "row account_list 1");
            // After signing in as a number without that link, the widget's configured number is
            // unavailable, so it shows the signed-in number and hides the name layout that opens
            // configuration.
            Phone.Do("menu item_logout", "menu menu_guest_login", "type phoneNumberInput +79780000003", "type passwordInput 333333", "tap loginButton");

            var screen = Phone.Do("widget AppWidget");
            Assert.Contains("widgetUserNumber: +7 978 000-00-03", screen);
            Assert.Contains("widgetUserBalance: 15.00", screen);
            Assert.Contains("widgetUserNameLayout gone", screen);
        }

        [Theory]
        [InlineData("AppWidgetSmall", "appwidget_refresh", "appwidget_balance: 350.75")]
        [InlineData("AppWidgetLarge", "adwl_refresh_iv", "txt_balance=350.75")]
        public void FailedRefreshKeepsTheLastDataWithTheTimeMarked(string widget, string refresh, string data)
        {
            Phone.SignIn();
            Phone.Do($"widget {widget}");

            var screen = Phone.Do("network off", $"widget {widget} tap {refresh}");
            Assert.Contains(data, screen);
            Assert.Contains(TimeInErrorColour, screen);
        }

        [Fact]
        public void EndedSessionTurnsTheWidgetToSignIn()
        {
            Phone.SignIn();
            Phone.Do("widget AppWidgetSmall");

            // The session runs out and the server refuses its refresh token.
            var authorization = Settings.Authorization;
            authorization.IssuedAt = DateTimeOffset.Now.AddHours(-2);
            authorization.RefreshToken = "ended";
            Settings.Authorization = authorization;
            var screen = Phone.Do("widget AppWidgetSmall tap appwidget_refresh");
            // The small widget falls back to its sign-in layout and no longer shows a balance.
            Assert.Contains("appwidget_layout_data gone", screen);
            Assert.DoesNotContain("appwidget_balance", screen);
        }
    }
}
