/*
 * Drives the signed-in profile screen through Phone commands and checks the rendered view text
 * against the fake server's data in RemoteServer.Store. Most tests sign in first, then change the
 * stored subscriber or content and tap refreshButton so the app fetches again. Assertions match
 * the view-id, type and text lines of the screen dump, and some also read back the server's state
 * to confirm what the app sent. Settings is read directly to check whether the session survived.
 */
using System.Linq;
using System.Text.Json.Nodes;
using Engine;
using Calvanix.LANNORIA.Mobile.Helpers;
using CalvanixLANNORIAMobile.Tests.Remote;
using Xunit;

namespace CalvanixLANNORIAMobile.Tests.Jobs
{
    /// <summary>
    /// Sharing the Phone collection makes xUnit run these tests one at a time with the other Phone
    /// classes, since they drive the same app, server store and settings.
    /// </summary>
    [Collection(nameof(Phone))]
    public class ProfileTests
    {
        /// <summary>
        /// Returns the store's subscriber record for a number, by default the one Phone.SignIn
        /// uses; tests change its fields and the app sees the change on its next fetch.
        /// </summary>
        private static MiddleApi.Subscriber Subscriber(string number = Phone.Number) => RemoteServer.Store.Find(number);

        [Fact]
        public void ProfileShowsPlanBalanceAndEachBalanceByItsDisplayTypeAndRefreshReloadsIt()
        {
            var screen = Phone.SignIn();

            Assert.Contains("tpTextView AppCompatTextView \"Волна Старт\"", screen);
            // The balance is shown with two decimals and the ruble sign, so the 99.5 set below
            // appears as 99.50 after the refresh.
            Assert.Contains("balanceTextView AppCompatTextView \"350.75₽\"", screen);
            Assert.Contains("refreshTimestampTextView AppCompatTextView \"Обновлено ", screen);
            // Packages: circular minutes and data, a line of SMS, a text row.
            Assert.Contains("textViewValue AppCompatTextView \"120\"\ntextViewUnit AppCompatTextView \"минут\"", screen);
            Assert.Contains("package_initial_value_text AppCompatTextView \" из 100 SMS\"", screen);
            Assert.Contains("packagesRecyclerView RecyclerView\ntitle AppCompatTextView \"Звонки внутри сети\"\nvalue AppCompatTextView \"430 \"", screen);
            // Resource balances: circular minutes and traffic (in GB from 1024 MB), a line of SMS.
            Assert.Contains("circularValueTextView AppCompatTextView \"120\"\ncircularResourceTypeTextView AppCompatTextView \"минут\"", screen);
            Assert.Contains("circularValueTextView AppCompatTextView \"5\"\ncircularResourceTypeTextView AppCompatTextView \"ГБ\"", screen);
            Assert.Contains("remainingValueTextView AppCompatTextView \"87\"\ninitialValueTextView AppCompatTextView \" SMS\"", screen);

            // Changing the stored balance and tapping refresh checks that the profile is fetched
            // again and not kept from sign-in.
            Subscriber().Balance = 99.5;
            Assert.Contains("balanceTextView AppCompatTextView \"99.50₽\"", Phone.Do("tap refreshButton"));
        }

        [Fact]
        public void TrafficListedAsTextIsInGigabytesFrom1024MegabytesAndInMegabytesBelow()
        {
            Phone.SignIn();
            // The two added rows differ only in value, one at 2048 and one below 1024, so a single
            // refresh shows both units side by side: 2048 MB becomes "2 ГБ" and 512 stays "512
            // МБ".
            Subscriber().ResourceBalances.Add(JsonNode.Parse("{\"id\": 4, \"title\": \"Трафик\", \"metadata\": {\"unitType\": 3, \"value\": 2048, \"displayType\": 0}}"));
            Subscriber().ResourceBalances.Add(JsonNode.Parse("{\"id\": 5, \"title\": \"Трафик\", \"metadata\": {\"unitType\": 3, \"value\": 512, \"displayType\": 0}}"));

            var screen = Phone.Do("tap refreshButton");

            Assert.Contains("valueTextView AppCompatTextView \"2 \"\nunitTextView AppCompatTextView \"ГБ\"", screen);
            Assert.Contains("valueTextView AppCompatTextView \"512 \"\nunitTextView AppCompatTextView \"МБ\"", screen);
        }

        [Fact]
        public void RefreshThatTheServerRefusesWithBearer401EndsTheSession()
        {
            Phone.SignIn();
            // Revoking the stored refresh token makes the server refuse the session, and the app
            // answers by returning to the guest home and clearing Settings.Authorization.
            RemoteServer.Store.Revoke(Settings.Authorization.RefreshToken);

            var screen = Phone.Do("tap refreshButton");

            Assert.Contains("== NavigationDrawerActivity / HomeFragment", screen);
            Assert.Null(Settings.Authorization);
        }

        [Fact]
        public void RefreshThatFailsOtherwiseKeepsTheProfileAndShowsASnackbar()
        {
            Phone.SignIn();
            // Removing the banner content breaks a different part of the refresh, so the failure
            // is not an authorization one and the session must stay.
            RemoteServer.Store.Content.Remove("profileBanners");

            var screen = Phone.Do("tap refreshButton");

            Assert.Contains("== NavigationDrawerActivity / ProfileFragment", screen);
            Assert.Contains("== snackbar: Не удалось загрузить данные", screen);
            Assert.NotNull(Settings.Authorization);
        }

        [Fact]
        public void ChosenCityIsShownAndKeptForTheNextStart()
        {
            // The Start handle is kept so that Restart can relaunch the app and show that the
            // chosen city was stored.
            var finger = Phone.Start();

            var list = Phone.Do("tap layoutPeriodSpinner");
            Assert.Contains("cityNameTextView AppCompatTextView \"Ялта\"\nairTemperatureTextView AppCompatTextView \"+21°\"\nwaterTemperatureTextView AppCompatTextView \"+17°\"", list);
            Assert.Contains("textViewCaption AppCompatTextView \"Ялта\"", Phone.Do("row recyclerView 4"));

            Assert.Contains("textViewCaption AppCompatTextView \"Ялта\"", finger.Restart());
            Assert.Equal("Ялта", Settings.City);
        }

        [Fact]
        public void BannersComeInPriorityOrderAndOpenAnAppRouteOrTheBrowser()
        {
            Assert.Contains("sliderView SliderView\n- AspectRatioImageView imageuri=\"" + RemoteServer.Url + "/media/banners/122.png\"", Phone.SignIn());

            // Banner row 1 carries an app route and opens the service list inside the app, while
            // row 2, reached after going back, carries a web link that is handed to the browser.
            Assert.Contains("== NavigationDrawerActivity / UserServiceListFragment", Phone.Do("row sliderView 1"));

            Assert.Contains(Phone.Opened + "https://partner.example/offers", Phone.Do("back", "row sliderView 2"));
        }

        [Fact]
        public void PromoButtonsSwitchTheServiceOnAndChangeThePlanAfterConfirming()
        {
            Phone.SignIn();

            var confirm = Phone.Do("tap promotionButtonLayout1");
            Assert.Contains("== dialog: Подключить опцию «Безлимит на соцсети»? Стоимость подключения — 50 ₽", confirm);
            // Confirming and closing the result dialog shows the balance 50 lower, 350.75 − 50 =
            // 300.75, and the store records service 2004 for the subscriber.
            Assert.Contains("balanceTextView AppCompatTextView \"300.75₽\"", Phone.Do("dialog Подключить", "dialog OK"));
            Assert.Contains(2004, Subscriber().Services);

            Assert.Contains("tv_dialog_title AppCompatTextView \"Перейти на тариф «Волна Макс»?\"", Phone.Do("tap promotionButtonLayout0"));
            var screen = Phone.Do("tap btn_dialog_1");
            Assert.Contains("tv_dialog_title AppCompatTextView \"Тариф изменён\"", screen);
            Assert.Contains("tpTextView AppCompatTextView \"Волна Макс\"", screen);
            Assert.Equal(1003, Subscriber().Tariff);
        }

        [Fact]
        public void PlanChangeThatTheServerRefusesShowsItsReason()
        {
            // For this subscriber the server refuses the plan change; the dialog shows the
            // server's reason and the stored tariff stays 1004.
            Phone.SignIn("9780000003", "333333");

            var screen = Phone.Do("tap promotionButtonLayout0", "tap btn_dialog_1");

            Assert.Contains("== dialog: Не удалось сменить тариф Недостаточно средств: переход стоит 200 ₽", screen);
            Assert.Equal(1004, Subscriber("9780000003").Tariff);
        }

        [Fact]
        public void ConversionSendsTheChosenOfferAndShowsTheBalancesTheServerComputed()
        {
            Phone.SignIn();

            var offers = Phone.Do("tap btnConversionMinuteToTraffic");
            Assert.Contains("btn_conversation_unit1 AppCompatButton \"50 мин → 500 МБ\"\n  btn_conversation_unit2 AppCompatButton \"100 мин → 1000 МБ\"", offers);

            // The second offer, 100 minutes for 1000 MB, takes the 120 minutes down to 20. The
            // stored resource 3 ends at 6120, and 6120 / 1024 ≈ 5.98 is shown rounded to one
            // decimal as 6.0 GB.
            var screen = Phone.Do("tap btn_conversation_unit2", "tap btn_dialog_1");
            Assert.Contains("circularValueTextView AppCompatTextView \"20\"\ncircularResourceTypeTextView AppCompatTextView \"минут\"", screen);
            Assert.Contains("circularValueTextView AppCompatTextView \"6.0\"\ncircularResourceTypeTextView AppCompatTextView \"ГБ\"", screen);
            Assert.Equal(6120, (double)RemoteServer.Store.Resource(Subscriber(), 3)["value"]);
        }

        [Fact]
        public void DisabledConversionShowsItsTextAndSendsNothing()
        {
            // For this subscriber the minute-to-traffic conversion is disabled, so the button
            // shows the server's text instead of the offers, and resource 1 stays at 40.
            Phone.SignIn("9780000002", "222222");

            var screen = Phone.Do("tap btnConversionMinuteToTraffic");

            Assert.Contains("tv_dialog_title AppCompatTextView \"Минуты в трафик\"\n  tv_dialog_message AppCompatTextView \"Недостаточно минут для обмена\"", screen);
            Assert.DoesNotContain("btn_conversation_unit1", screen);
            Assert.Equal(40, (double)RemoteServer.Store.Resource(Subscriber("9780000002"), 1)["value"]);
        }
    }
}
