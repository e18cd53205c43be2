/*
 * Covers the payment screen, the bill request form and the bill details by category, for a
 * signed-in subscriber and for a guest. Bill requests are checked where the server recorded them,
 * so an empty list proves the app sent nothing. Phone.Start or Phone.SignIn begins every test with
 * fresh server data, so request counts never carry over between tests.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Engine;
using OxyPlot.Series;
using OxyPlot.Xamarin.Android;
using CalvanixLANNORIAMobile.Tests.Remote;
using Xunit;

namespace CalvanixLANNORIAMobile.Tests.Jobs
{
    [Collection(nameof(Phone))]
    public class PaymentTests
    {
        /// <summary>
        /// Expression-bodied, so each read takes a new snapshot of the recorded requests rather
        /// than a list fixed once.
        /// </summary>
        private static JsonObject[] BillingRequests => RemoteServer.Store.BillingRequests.ToArray();

        [Fact]
        public void SubscriberSeesThePaymentBannersAndTopUpItemsOpenTheServersLinks()
        {
            Phone.SignIn();
            var screen = Phone.Do("tap topUpButton");

            Assert.Contains("== NavigationDrawerActivity / PaymentFragment", screen);
            Assert.Contains($"viewPagerImages SliderView\n- AspectRatioImageView imageuri=\"{RemoteServer.Url}/media/banners/131.png\"", screen);
            // These three items hand an external link to another app instead of opening a screen
            // inside this one.
            Assert.Contains(Phone.Opened + "https://pay.operator-portal.example/card", Phone.Do("tap btnCarMenu"));
            Assert.Contains(Phone.Opened + "https://qiwi.example/operator", Phone.Do("tap btnQiwiMenu"));
            Assert.Contains(Phone.Opened + "https://pay.operator-portal.example/transfer", Phone.Do("tap btnTransferMenu"));
            Assert.Contains("/ BillingFragment", Phone.Do("tap btnBillsMenu"));
            // "back" returns to the payment screen first, so each of these buttons is tapped from
            // there.
            Assert.Contains("/ DetailsBillCategoriesFragment", Phone.Do("back", "tap btnDetailsMenu"));
            Assert.Contains("/ TerminalsMapFragment", Phone.Do("back", "tap btnTerminalsMenu"));
        }

        [Fact]
        public void GuestGetsThePaymentItemsWithoutTheBannerCard()
        {
            Phone.Start();
            var screen = Phone.Do("route volnaapp://content/payment/0");

            Assert.Contains("== NavigationDrawerActivity / PaymentFragment", screen);
            Assert.Contains("btnCarMenu", screen);
            // A guest keeps the payment items but gets neither the bottom banner block nor any
            // banner image.
            Assert.DoesNotContain("vg_bottom", screen);
            Assert.DoesNotContain("/media/banners/", screen);
        }

        [Fact]
        public void BillForTwoChosenDatesIsRequestedForTheEnteredEmailAndTheEmailIsRemembered()
        {
            Phone.SignIn();
            // Row 3 of the period spinner is the custom period with two date pickers; the start
            // picked here lies after the end.
            Phone.Do("menu menu_common_payment", "tap btnBillsMenu", "row spin_periodType 3", "type edit_email me@mail.example",
                "tap periodStartDatePicker", "date 2026-11-20", "dialog OK", "tap periodEndDatePicker", "date 2026-11-02", "dialog OK");

            // A start after the end is stopped in the app with a snackbar, and the empty request
            // list shows nothing reached the server.
            Assert.Contains("== snackbar: Не удалось отправить данные", Phone.Do("tap btn_submit"));
            Assert.Empty(BillingRequests);

            var screen = Phone.Do("tap periodStartDatePicker", "date 2026-11-01", "dialog OK", "tap btn_submit");

            Assert.Contains("periodStartDatePicker MaterialDatePicker \"01.11.2026\"", screen);
            var request = Assert.Single(BillingRequests);
            // The number comes from the signed-in account, not from the form; only the email is
            // taken from what was typed.
            Assert.Equal(("9780000001", "me@mail.example"), ((string)request["number"], (string)request["email"]));
            Assert.Equal((new DateTime(2026, 11, 1), new DateTime(2026, 11, 2)), ((DateTime)request["start"], (DateTime)request["end"]));
            // Leaving and reopening the form shows the last sent email again.
            Assert.Contains("edit_email TextInputEditText \"me@mail.example\"", Phone.Do("back", "tap btnBillsMenu"));
        }

        /// <summary>
        /// Period rows 0, 1 and 2 start 0, 7 and 30 days back and all end today; row 1, for
        /// example, sends Today.AddDays(-7) to Today.
        /// </summary>
        [Theory]
        [InlineData(0, 0)]
        [InlineData(1, -7)]
        [InlineData(2, -30)]
        public void PresetPeriodsEndToday(int periodType, int days)
        {
            Phone.SignIn();
            Phone.Do("menu menu_common_payment", "tap btnBillsMenu", $"row spin_periodType {periodType}", "type edit_email me@mail.example", "tap btn_submit");

            var request = Assert.Single(BillingRequests);
            Assert.Equal((DateTime.Today.AddDays(days), DateTime.Today), ((DateTime)request["start"], (DateTime)request["end"]));
        }

        /// <summary>
        /// An empty field and an address without a domain ending fail different checks, each shown
        /// as an error on the email field, and neither sends a request.
        /// </summary>
        [Theory]
        [InlineData("", "Обязательное поле")]
        [InlineData("me@mail", "Неверный адрес e-mail")]
        public void BillIsNotRequestedForAMissingOrInvalidEmail(string email, string message)
        {
            Phone.SignIn();
            var screen = Phone.Do("menu menu_common_payment", "tap btnBillsMenu", $"type edit_email {email}", "tap btn_submit");

            Assert.Contains($"frame_email TextInputLayout error=\"{message}\"", screen);
            Assert.Empty(BillingRequests);
        }

        [Fact]
        public void BillDetailsOfAChosenMonthShowTheChargesByCategoryAndACategorysCharges()
        {
            Phone.SignIn();
            var month = DateTime.Today.AddMonths(-1);
            // Row 1 of the period list is the previous month, which is why the caption below is
            // built from AddMonths(-1).
            var screen = Phone.Do("menu menu_common_payment", "tap btnDetailsMenu", "tap layoutPeriodSpinner", "row periodView 1");

            // The screen shows the month name capitalized, so the test upper-cases the first
            // letter of the ru-RU formatted name.
            var caption = month.ToString("MMMM yyyy", new System.Globalization.CultureInfo("ru-RU"));
            Assert.Contains($"textViewCaption AppCompatTextView \"{char.ToUpper(caption[0])}{caption[1..]}\"", screen);
            // The total equals the sum of the pie slices checked below: 350 + 80 + 36.5 + 3 + 45 =
            // 514.5.
            Assert.Contains("plotSumView AppCompatTextView \"514.50 ₽\"", screen);
            Assert.DoesNotContain("recoverableExceptionRetryButton", screen);
            Assert.Contains("nameView AppCompatTextView \"Звонки\"\nsumView AppCompatTextView \"36.50 ₽\"", screen);
            // Only the plot view that is shown is taken, and it must hold exactly one series, a
            // pie.
            var chart = (PieSeries)AndroidRuntime.CurrentActivity.Content.Descendants().OfType<PlotView>().Single(x => x.IsShown).Model.Series.Single();
            Assert.Equal(new[] { 350, 80, 36.5, 3, 45 }, chart.Slices.Select(x => x.Value));

            screen = Phone.Do("row categoriesRecyclerView 1");

            Assert.Contains("== NavigationDrawerActivity / DetailsBillServicesFragment", screen);
            Assert.Contains("toolbar_title AppCompatTextView \"Полезные услуги\"", screen);
            // The service charge is dated the first day of the chosen month.
            Assert.Contains($"nameView AppCompatTextView \"Мобильный интернет+\"\nsumView AppCompatTextView \"- 50.00 ₽\"\ndateView AppCompatTextView \"01.{month:MM.yyyy}\"", screen);
        }

        [Fact]
        public void MonthWithoutChargesShowsTheEmptyStateInPlaceOfTheLastMonthsCharges()
        {
            Phone.SignIn();
            Phone.Do("route volnaapp://content/detailsBillCategories/0", "tap layoutPeriodSpinner", "row periodView 1", "row categoriesRecyclerView 1");

            // Row 5 is a month without charges, picked on the services screen, whose entries from
            // the previous month must give way to the empty state.
            var screen = Phone.Do("tap layoutPeriodSpinner", "row periodView 5");

            Assert.Contains("noDataInListView AppCompatTextView \"Нет данных за период\"", screen);
            Assert.DoesNotContain("recoverableExceptionRetryButton", screen);
            Assert.DoesNotContain("Мобильный интернет+", screen);
            Assert.DoesNotContain("Абонентская плата", screen);
            // Back on the categories screen no total is shown either.
            Assert.DoesNotContain("plotSumView", Phone.Do("back"));
        }
    }
}
