/*
 * Covers the services catalogue as a guest and as a subscriber: browsing categories, opening a
 * service screen, and switching services on or off through confirmation dialogs. Every change goes
 * through the fake server. Lists reopened by route are checked to show that they come from the
 * server and not from the screen's own state.
 */
using System.Linq;
using Xunit;

namespace CalvanixLANNORIAMobile.Tests.Jobs
{
    [Collection(nameof(Phone))]
    public class ServiceTests
    {
        [Fact]
        public void GuestBrowsesServicesByCategoryAndActivatingOneAsksToSignInAndComesBack()
        {
            // As a guest the services menu opens the category list, and any attempt to activate a
            // service leads to the sign-in screen.
            Phone.Start();

            var screen = Phone.Do("menu menu_guest_services");
            Assert.Contains("== NavigationDrawerActivity / GuestServiceCategoryListFragment", screen);
            Assert.Contains("textView AppCompatTextView \"Развлечения\"", screen);

            screen = Phone.Do("row view_list 2");
            Assert.Contains("Опция «Музыка»", screen);
            // Back returns from the sign-in screen to the category so the next row can be opened.
            Assert.Contains("/ AuthorizationFragment", Phone.Do("tap itemview_service_view_disabled_switch"));
            Phone.Do("back");

            // The list leaves the description out; the service screen fetches it.
            screen = Phone.Do("row servicePreviewListView 1");
            Assert.Contains("headerText AppCompatTextView \"Опция услуги «Музыка»\"", screen);
            Assert.Contains("serviceDescription WebView url=\"file:///android_asset/\" page=\"Миллионы песен без рекламы.\"", screen);
            Assert.Contains("guestCaption AppCompatTextView \"Войдите, чтобы подключить\"", screen);

            Assert.Contains("/ AuthorizationFragment", Phone.Do("tap button"));
            // Signing in from the service screen returns to the same service, now in its
            // subscriber form with the Подключить button and no guest caption.
            screen = Phone.Do("type phoneNumberInput +7" + Phone.Number, "type passwordInput " + Phone.Password, "tap loginButton");

            Assert.Contains("== NavigationDrawerActivity / UserServiceFragment", screen);
            Assert.Contains("headerText AppCompatTextView \"Опция услуги «Музыка»\"", screen);
            Assert.Contains("button AppCompatButton \"Подключить\"", screen);
            Assert.DoesNotContain("guestCaption", screen);
        }

        [Fact]
        public void SubscriberSeesActiveServicesAndTheCatalogueWithThemMarked()
        {
            Phone.SignIn();

            var screen = Phone.Do("menu menu_user_services");
            Assert.Contains("\"Опция «Мобильный интернет+»\"\n", screen);
            Assert.Contains("\"Кто звонил\"\n", screen);
            // The active list holds only the subscriber's services, so the Music option must be
            // absent until it is switched on.
            Assert.DoesNotContain("Музыка", screen);

            Assert.Contains("textView AppCompatTextView \"Интернет\"", Phone.Do("row tabLayout 1"));
            screen = Phone.Do("row viewPager 0");
            // In the catalogue an active service's switch is on and the others are off; the two
            // prices tell the rows apart.
            Assert.Contains("\"50 ₽/мес\"\nitemview_service_Switch SilentSwitch on", screen);
            Assert.Contains("\"90 ₽/мес\"\nitemview_service_Switch SilentSwitch off", screen);

            screen = Phone.Do("row servicePreviewListView 0");
            Assert.Contains("== NavigationDrawerActivity / UserServiceFragment", screen);
            Assert.Contains("valueTextView AppCompatTextView \"50 ₽/мес\"", screen);
            Assert.Contains("serviceDescription WebView url=\"file:///android_asset/\" page=\"Дополнительные 5 ГБ каждый месяц.\"", screen);
            Assert.Contains("button AppCompatButton \"Отключить\"", screen);

            Assert.Contains(Phone.Opened + "https://operator-portal.example/services/2001", Phone.Do("tap siteUrl"));
        }

        [Fact]
        public void SwitchingAServiceOnOrOffChangesTheServerAndTheLists()
        {
            Phone.SignIn();
            Phone.Do("menu menu_user_services", "row tabLayout 1", "row viewPager 2");

            // Turning the switch on does not change the service yet; it first asks for
            // confirmation and shows the price.
            var screen = Phone.Do("check itemview_service_Switch on");
            Assert.Contains("== dialog: Подключить опцию «Музыка»? Стоимость подключения — 10 ₽\n\nУслуга «Музыка» подключена", screen);

            screen = Phone.Do("dialog Подключить");
            Assert.Contains("== dialog: Заявка принята Услуга будет подключена в ближайшее время", screen);
            // Once the request is accepted, the active-services tab, tab 0, lists the newly added
            // option.
            Assert.Contains("\"Опция «Музыка»\"", Phone.Do("dialog OK", "back", "row tabLayout 0"));

            // Opened afresh, the list comes from the server again.
            Assert.Contains("\"Опция «Музыка»\"", Phone.Do("route volnaapp://content/services/0000"));

            // The switch in the reopened list belongs to the mobile internet option, which is
            // switched off here and is then missing when the list is fetched again.
            screen = Phone.Do("check itemview_service_Switch off");
            Assert.Contains("== dialog: Отключить опцию «Мобильный интернет+»?\n", screen);
            Assert.Contains("== dialog: Услуга отключена", Phone.Do("dialog Отключить"));
            Assert.DoesNotContain("Мобильный интернет+", Phone.Do("dialog OK", "route volnaapp://content/services/0000"));
        }

        /// <summary>
        /// Two ways the switch must fall back: declining the dialog on the standard account, and
        /// the server refusing activation for account 9780000003, which also shows the server's
        /// error text.
        /// </summary>
        [Theory]
        [InlineData(Phone.Number, Phone.Password, "check itemview_service_Switch on", "Музыка", "Отмена", null)]
        [InlineData("9780000003", "333333", "tap itemview_service_button", "Безлимит на соцсети", "Подключить",
            "== dialog: Ошибка при подключении услуги Услуга недоступна на вашем тарифе")]
        public void OnNoOrARefusalTheSwitchReturnsWithoutAnotherChange(string number, string password, string toggle, string service, string answer, string error)
        {
            Phone.SignIn(number, password);
            Phone.Do("menu menu_user_services", "row tabLayout 1", "row viewPager 2", toggle);

            var screen = Phone.Do("dialog " + answer);

            Assert.Contains($"\"Опция «{service}»\"", screen);
            Assert.DoesNotContain("SilentSwitch on", screen);
            Assert.DoesNotContain("SilentSwitchAsButton \"Отключить\"", screen);
            // FirstOrDefault gives the first dialog line, or null when no dialog is shown, so the
            // declined case expects null and the refused case expects the server's message.
            Assert.Equal(error, screen.Split('\n').FirstOrDefault(x => x.StartsWith("== dialog")));
            // Fetching the active list again proves that nothing was activated on the server.
            Assert.DoesNotContain(service, Phone.Do("route volnaapp://content/services/0000"));
        }

        [Fact]
        public void ServiceScreenOffersWhatTheServerSaysAndSwitchesIt()
        {
            Phone.SignIn();

            // The route opens a service screen directly; the button label follows the subscriber's
            // state on the server, which is active here, so it offers Отключить.
            Assert.Contains("button AppCompatButton \"Отключить\"", Phone.Do("route volnaapp://content/service/21?externalId=2001"));
            Assert.Contains("== dialog: Отключить опцию «Мобильный интернет+»?\n  [Отключить]", Phone.Do("tap button"));

            var screen = Phone.Do("dialog Отключить");
            // After confirming, the button is disabled with an in-progress label while the server
            // reports the request as accepted.
            Assert.Contains("button AppCompatButton \"В процессе отключения...\" disabled", screen);
            Assert.Contains("== dialog: Заявка принята Услуга будет отключена в ближайшее время", screen);
        }
    }
}
