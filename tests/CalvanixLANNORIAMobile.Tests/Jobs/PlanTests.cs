/*
 * Checks plan browsing as a guest, and plan changes and criteria edits as a subscriber, reading
 * results from the screen text and its dialogs. Tests of server refusals first change the account
 * through ElsewhereAsMainNumber, which calls the server directly while the app still shows the
 * older data, and then check how the app reports the refusal and reloads. On the plans screen
 * tabsLayout row 0 is the current plan and row 1 the list of all plans, whose rows tabsViewPager
 * then opens.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using CalvanixLANNORIAMobile.Tests.Remote;
using Engine;
using Xunit;

namespace CalvanixLANNORIAMobile.Tests.Jobs
{
    [Collection(nameof(Phone))]
    public class PlanTests
    {
        /// <summary>What the main number's owner does meanwhile on another phone.</summary>
        private static void ElsewhereAsMainNumber(string path, string json)
        {
            using var client = new HttpClient();
            // A password grant with Phone's number and password; the blocking Result calls make
            // the change finish before the test's next command runs.
            var token = client.PostAsync(RemoteServer.Url + "/connect/token", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["grant_type"] = "password", ["client_id"] = "mobile-app.client", ["username"] = Phone.Number, ["password"] = Phone.Password
            })).Result.Content.ReadAsStringAsync().Result;
            // The access token from that response authorizes the change that follows.
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", JsonDocument.Parse(token).RootElement.GetProperty("access_token").GetString());
            // Asserting success here makes a failed server-side change fail at this point instead
            // of showing up later as a wrong screen.
            Assert.True(client.PostAsync(RemoteServer.Url + path, new StringContent(json, Encoding.UTF8, "application/json")).Result.IsSuccessStatusCode);
        }

        [Fact]
        public void GuestSeesTheActivePlansAndOpensOneWithItsLinks()
        {
            Phone.Start();

            // Only the plans offered now are listed; a plan missing from this list is not shown to
            // guests.
            var list = Phone.Do("tap tvPlans");
            Assert.Contains("== NavigationDrawerActivity / GuestPlanListFragment", list);
            Assert.Contains("\"Волна Смарт\"", list);
            Assert.Contains("valueTextView AppCompatTextView \"25 ГБ\"", list);
            Assert.DoesNotContain("Волна Классик", list);
            Assert.DoesNotContain("recoverableExceptionRetryButton", list);

            var plan = Phone.Do("row guest_plan_list_recycler_view 1");
            Assert.Contains("== NavigationDrawerActivity / GuestPlanFragment", plan);
            Assert.Contains("collapsibleCardHeaderTextView SpannableTextView \"Звонки\"", plan);
            Assert.DoesNotContain("recoverableExceptionRetryButton", plan);

            Assert.Contains(Phone.Opened + "https://operator-portal.example/tariffs/1002", Phone.Do("tap siteUrl"));
            // The site link opens the plan's own page, while this button opens the general plans
            // page; EndsWith requires that link to be the last thing the screen prints.
            Assert.EndsWith(Phone.Opened + "https://operator-portal.example/tariffs", Phone.Do("tap button"));
        }

        /// <summary>
        /// Id 13 exists and shows its features; id 99 has no plan, so the plan screen shows its
        /// not-found message instead.
        /// </summary>
        [Theory]
        [InlineData(13, "collapsibleCardHeaderTextView SpannableTextView \"Интернет\"")]
        [InlineData(99, "recoverableExceptionMessage AppCompatTextView \"Здесь должно было быть описание тарифа, но мы его не нашли\"")]
        public void GuestRouteLoadsThePlanWithItsFeaturesByItself(int id, string shown)
        {
            Phone.Start();

            var plan = Phone.Do("route volnaapp://content/tariff/" + id);

            Assert.Contains("== NavigationDrawerActivity / GuestPlanFragment", plan);
            Assert.Contains(shown, plan);
        }

        [Fact]
        public void SubscriberSeesTheCurrentPlanAndAllPlansAndOpensOne()
        {
            Phone.SignIn();

            var mine = Phone.Do("menu menu_user_plans");
            Assert.Contains("- TextView \"Волна Старт\"", mine);
            Assert.Contains("button AppCompatButton \"Текущий тариф\"", mine);
            Assert.Contains("criteriaSwitch SilentSwitch on", mine);
            Assert.DoesNotContain("recoverableExceptionRetryButton", mine);

            var all = Phone.Do("row tabsLayout 1");
            Assert.Contains("itemview_plan_TextView_headline AppCompatTextView \"Волна Старт\"\nitemview_plan_TextView_shortDescription AppCompatTextView \"Минуты и интернет на каждый день\"\nitemview_plan_LinearLayout_userTariffPlan", all);
            // Exactly one line of the list carries the current-plan marker, the one directly under
            // the current plan's description checked above.
            Assert.Single(all.Split('\n'), l => l.StartsWith("itemview_plan_LinearLayout_userTariffPlan"));

            var plan = Phone.Do("row tabsViewPager 2");
            Assert.Contains("== NavigationDrawerActivity / UserPlanFragment", plan);
            Assert.Contains("- TextView \"Волна Макс\"", plan);
            Assert.Contains("button AppCompatButton \"Подключить\"", plan);
            Assert.DoesNotContain("recoverableExceptionRetryButton", plan);
        }

        [Fact]
        public void RouteOpensAPlanFromTheAccountThatCanBeChangedTo()
        {
            Phone.SignIn();

            // Opened by link while signed in, plan 13 differs from the current plan and so offers
            // the connect button.
            Assert.Contains("button AppCompatButton \"Подключить\"", Phone.Do("route volnaapp://content/tariff/13"));
            Assert.Contains("Перейти на тариф «Волна Макс»?", Phone.Do("tap button"));
            // btn_dialog_1 confirms; the page then marks plan 13 as current and disables its
            // button.
            Assert.Contains("button AppCompatButton \"Текущий тариф\" disabled", Phone.Do("tap btn_dialog_1"));

            // The first tap dismisses the result dialog; opening the same link again and tapping
            // the button now leads to the plan list showing the new plan.
            var mine = Phone.Do("tap btn_dialog_1", "route volnaapp://content/tariff/13", "tap button");
            Assert.Contains("== NavigationDrawerActivity / UserPlanListFragment", mine);
            Assert.Contains("- TextView \"Волна Макс\"", mine);
        }

        [Fact]
        public void SubscriberChangesThePlanAfterConfirmingItsPrice()
        {
            Phone.SignIn();
            Phone.Do("menu menu_user_plans", "row tabsLayout 1", "row tabsViewPager 1");

            var confirm = Phone.Do("tap button");
            Assert.Contains("tv_dialog_title AppCompatTextView \"Перейти на тариф «Волна Смарт»?\"", confirm);
            // The confirmation names the target plan and its price before anything is sent.
            Assert.Contains("tv_dialog_message AppCompatTextView \"100 ₽\"", confirm);

            var done = Phone.Do("tap btn_dialog_1");
            Assert.Contains("tv_dialog_message AppCompatTextView \"Тариф изменён\"", done);
            Assert.Contains("button AppCompatButton \"Текущий тариф\" disabled", done);

            var mine = Phone.Do("tap btn_dialog_1", "back", "row tabsLayout 0");
            Assert.Contains("- TextView \"Волна Смарт\"", mine);
            Assert.DoesNotContain("Волна Старт", mine);
            Assert.Contains("balanceTextView AppCompatTextView \"250.75₽\"", Phone.Do("menu menu_user_profile"));
        }

        [Fact]
        public void ThePlanChangedToShowsAsCurrentWithItsCriteriaEditor()
        {
            // A second account; after its switch the plan page shows the criteria editor's submit
            // button beside the disabled current-plan button.
            Phone.SignIn("9780000002", "222222");

            var done = Phone.Do("menu menu_user_plans", "row tabsLayout 1", "row tabsViewPager 1", "tap button", "tap btn_dialog_1");
            Assert.Contains("button AppCompatButton \"Текущий тариф\" disabled", done);
            Assert.Contains("btn_submit AppCompatButton \"Применить\"", done);
        }

        [Fact]
        public void ServerRefusalShowsItsReason()
        {
            Phone.SignIn("9780000003", "333333");

            Phone.Do("menu menu_user_plans", "row tabsLayout 1", "row tabsViewPager 3", "tap button");
            var refused = Phone.Do("tap btn_dialog_1");

            // The dialog prints the server's reason after the app's own heading, and the connect
            // button stays because nothing changed.
            Assert.Contains("== dialog: Не удалось сменить тариф Недостаточно средств: переход стоит 200 ₽", refused);
            Assert.Contains("button AppCompatButton \"Подключить\"", refused);
        }

        [Fact]
        public void LinkedNumberTakenAwayOffersTheMainNumberAfterThePromoChange()
        {
            Phone.SignIn();
            // Row 1 of the accounts list switches the app to the linked number, as the toolbar
            // title shows.
            Assert.Contains("toolbar_title AppCompatTextView \"+7 (978) 000-00-02\"", Phone.Do("menu menu_user_accounts", "row accountsRecyclerView 1"));
            // The main number drops the link on the server while the app still acts for the linked
            // number.
            ElsewhereAsMainNumber("/api/v1.0/bundle/delete-bundle-account", "{\"msisdnMain\":\"9780000001\",\"msisdnAdditional\":\"9780000002\"}");

            // Starts a plan change for the linked number; confirming it runs into the removed
            // link.
            Phone.Do("tap promotionButtonLayout0");
            var refused = Phone.Do("tap btn_dialog_1");
            Assert.Contains("Не удалось сменить тариф Номер не привязан к вашему аккаунту", refused);
            Assert.Contains("отсутствует право управление номером\n +7 (978) 000-00-02", refused);

            // Dismissing the refusal switches the app back to the main number.
            Assert.Contains("toolbar_title AppCompatTextView \"+7 (978) 000-00-01\"", Phone.Do("tap btn_dialog_1"));
        }

        [Fact]
        public void ChangingToAPlanResetsItsEditorAndNamesTheCriteriaItBrings()
        {
            Phone.SignIn("9780000002", "222222");
            Phone.Do("menu menu_user_plans", "row tabsLayout 1", "row tabsViewPager 1");
            Assert.Contains("rb_2 RadioButton \"600 мин\" on", Phone.Do("tap rb_2"));

            var confirm = Phone.Do("tap button");

            // Asking to switch resets the editor to rb_1, and the message lists the criteria of
            // that choice, a price of 0 ₽ and the wait before edits are allowed.
            Assert.Contains("rb_1 RadioButton \"300 мин\" on", confirm);
            Assert.Contains("0 ₽\n\nВам будет подключено 300 мин, 10 ГБ, Безлимит.\n\nИзменить настройки тарифа вы сможете через 5 минут после перехода на него.", confirm);
        }

        [Fact]
        public void SubscriberChangesOnlyTheCriteriaTouchedAndSeesTheServersValues()
        {
            Phone.SignIn();
            // Only the switch is turned off; the rest of the editor stays as loaded.
            Phone.Do("menu menu_user_plans", "check criteriaSwitch off", "tap btn_submit");

            var sent = Phone.Do("tap btn_dialog_1");
            // The result names only the touched criterion, while the submit button stays disabled
            // and relabelled as long as the dialog is open.
            Assert.Contains("tv_dialog_message AppCompatTextView \"Безлимит на мессенджеры: изменено\"", sent);
            Assert.Contains("btn_submit AppCompatButton \"Отправка…\" disabled", sent);

            // Dismissing the dialog reloads the plan, so the switch shows the server's value and
            // the button gets its usual label back.
            var reloaded = Phone.Do("tap btn_dialog_1");
            Assert.DoesNotContain("== dialog", reloaded);
            Assert.Contains("criteriaSwitch SilentSwitch off", reloaded);
            Assert.Contains("btn_submit AppCompatButton \"Применить\"", reloaded);
        }

        [Fact]
        public void CriteriaRefusedByTheServerShowItsMessageAndThePlanReloads()
        {
            Phone.SignIn();
            Phone.Do("menu menu_user_plans", "tap rb_2");
            // The plan changes on the server after rb_2 was picked, so the value about to be sent
            // no longer fits the plan.
            ElsewhereAsMainNumber("/account/9780000001/plan", "{\"externalPlanId\":1002}");

            Phone.Do("tap btn_submit");
            Assert.Contains("tv_dialog_message AppCompatTextView \"Это значение недоступно на вашем тарифе\"", Phone.Do("tap btn_dialog_1"));

            var reloaded = Phone.Do("tap btn_dialog_1");
            Assert.Contains("- TextView \"Волна Смарт\"", reloaded);
            // The reloaded plan has no criteria editor, so no submit button remains.
            Assert.DoesNotContain("btn_submit", reloaded);
        }

        [Fact]
        public void CriteriaOfTheCurrentPlanChangeFromItsOwnPage()
        {
            Phone.SignIn();
            // Row 0 of the all-plans list is the current plan's own page; the criteria are changed
            // and submitted from there.
            Phone.Do("menu menu_user_plans", "row tabsLayout 1", "row tabsViewPager 0", "tap rb_2", "tap btn_submit");

            var sent = Phone.Do("tap btn_dialog_1");
            Assert.Contains("tv_dialog_title AppCompatTextView \"Параметры тарифа изменены\"", sent);

            var reloaded = Phone.Do("tap btn_dialog_1");
            // After dismissing, the reloaded page keeps rb_2 chosen.
            Assert.Contains("rb_2 RadioButton \"600 мин\" on", reloaded);
            Assert.Contains("btn_submit AppCompatButton \"Применить\"", reloaded);
        }
    }
}
