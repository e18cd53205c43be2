/*
 * Checks the content screens by driving the app with Phone.Do and searching its text dumps. It
 * covers the home screen's shortcuts, banners, news and outside links, pulling to refresh, paged
 * company news and articles, the regional section, the FAQ, links into content routes and landmark
 * fallbacks. Start and Publish change what the remote server serves: they write a copy of
 * seed.json with extra items and pass its path in the Seed variable before the server starts or
 * restarts. The variable is cleared afterwards so the next start uses the plain seed. Rows and
 * Texts pull counts and texts out of a dump line by line.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using CalvanixLANNORIAMobile.Tests.Remote;
using Xunit;

namespace CalvanixLANNORIAMobile.Tests.Jobs
{
    [Collection(nameof(Phone))]
    public class ContentTests
    {
        /// <summary>
        /// Every dump begins with this header, naming the activity and the fragment on top.
        /// </summary>
        private const string Top = "== NavigationDrawerActivity / ";

        [Fact]
        public void HomeOpensItsShortcutsBannersNewsAndLinks()
        {
            Phone.Start();
            // Each entry is a command, the fragment it should open and a text to find there. Back
            // returns to the home screen before the next entry.
            foreach (var (command, screen, text) in new[]
            {
                ("tap tvTopUp", "PaymentFragment", "Банковской картой"),
                ("tap tvPlans", "GuestPlanListFragment", "Волна Старт"),
                ("tap tvWhereToBuy", "RetailStoresMapFragment", "Салоны связи"),
                ("tap tv_crimea_disclosure_indicator", "AboutCrimeaFragment", "О Крыме"),
                ("tap cardViewCrimeaLandmarks", "LandmarksFragment", "Ласточкино гнездо"),
                ("tap cardViewCrimeaEvents", "EventsFragment", "Парад яхт"),
                ("tap cardViewCrimeaNews", "RegionalNewsFragment", "Курортный сезон начнётся раньше"),
                ("tap textViewCompanyNewsDisclosureIndicator", "CompanyNewsFragment", "Тариф «Волна Макс» стал дешевле"),
                ("row recyclerViewCompanyNews 1", "NewsArticleFragment`1", "article_title_text_view AppCompatTextView \"Новый салон связи в Ялте\""),
                // The large banners by priority: "Ночной безлимит" (services), then "Волна Макс" (tariffs).
                ("row sliderView 0", "GuestServiceCategoryListFragment", "Развлечения"),
                ("row sliderView 1", "GuestPlanListFragment", "Волна Макс"),
                ("row advantagesSliderView 0", "CoverageMapFragment", "Карта покрытия"),
            })
            {
                var shown = Phone.Do(command);
                Assert.StartsWith(Top + screen, shown);
                Assert.Contains(text, shown);
                Phone.Do("back");
            }

            // These open outside pages, and the dump then holds Phone.Opened followed by the
            // address.
            foreach (var (command, link) in new[]
            {
                ("tap tvJoin", "https://operator-portal.example/join"), ("tap imageViewSocialVKontakte", "https://vk.example/operator"),
                ("tap imageViewSocialFacebook", "https://facebook.example/operator"), ("tap imageViewSocialInstagram", "https://instagram.example/operator"),
                ("tap imageViewSocialYouTube", "https://youtube.example/operator"), ("row advantagesSliderView 2", "https://operator-portal.example/calls"),
            })
                Assert.Contains(Phone.Opened + link, Phone.Do(command));
        }

        [Fact]
        public void HomePulledDownShowsNewsPublishedMeanwhile()
        {
            Phone.Start();
            // Published after the app has started, so only a refresh can bring it in.
            Publish("news", "{\"id\": 299, \"title\": \"Свежая новость\", \"metadata\": {\"publishDate\": \"{today+0 8:00}\"}}");

            var screen = Phone.Do("pull swipeRefreshLayout");

            Assert.Contains("Свежая новость", screen);
            Assert.Contains("Сеть 4G запущена в Бахчисарае", screen);
            // The new item appears and the oldest one shown before is no longer on the home
            // screen.
            Assert.DoesNotContain("Новый салон связи в Ялте", screen);
        }

        [Fact]
        public void CompanyNewsLoadsPagesOf32AtTheEndAndOpensAnArticleWithItsTextAndSource()
        {
            // Thirty archive items dated 21 to 50 days back, older as the number grows, so they
            // sort after the seed's news.
            Start(Enumerable.Range(1, 30).Select(x => ("news",
                $"{{\"id\": {1000 + x}, \"title\": \"Архив {x}\", \"description\": \"<p>Архив {x}.</p>\", \"metadata\": {{\"publishDate\": \"{{today-{20 + x}}}\"}}}}")).ToArray());

            var list = Phone.Do("menu menu_common_news");
            // 32 rows make the first page: the four seed items, then Архив 1 to 28. Scrolling to
            // the end loads the last two, 34 rows in all.
            Assert.Equal(32, Rows(list));
            Assert.StartsWith("Сеть 4G запущена в Бахчисарае", list.Split("titleTextView AppCompatTextView \"")[1]);
            // The closing quote ties the match to the end of the title.
            Assert.Contains("Архив 28\"", list);
            Assert.DoesNotContain("recoverableExceptionRetryButton", list);
            Assert.Equal(34, Rows(Phone.Do("scroll articles_scroll_view_container")));
            Assert.Contains("Архив 30\"", Phone.Do("scroll articles_scroll_view_container"));

            // The list copy comes without the text; the article loads it.
            var article = Phone.Do("row articles_recycler_view 0");
            Assert.Contains("article_title_text_view AppCompatTextView \"Сеть 4G запущена в Бахчисарае\"", article);
            // The date line is the publish date, yesterday, formatted as day, full month name and
            // year in Russian.
            Assert.Contains($"article_brief_description_text_view AppCompatTextView \"{DateTime.Today.AddDays(-1).ToString("d MMMM yyyy", new System.Globalization.CultureInfo("ru-RU"))}\"", article);
            // The article text is shown in a WebView over a local asset base, and the dump gives
            // its page as plain text.
            Assert.Contains("article_description_web_view WebView url=\"file:///android_asset/\" page=\"Сеть 4G запущена в Бахчисарае.\"", article);
            Assert.Contains(Phone.Opened + "https://operator-portal.example/news/201", Phone.Do("tap article_clickable_source_text_view"));
        }

        [Fact]
        public void RegionalSectionShowsNewsEventsOfAChosenDayAndLandmarks()
        {
            Phone.Start();
            var news = Phone.Do("menu menu_common_about", "tap newsLayout", "row articles_recycler_view 1");
            Assert.Contains("article_title_text_view AppCompatTextView \"Курортный сезон начнётся раньше\"", news);
            Assert.Contains("article_description_web_view WebView url=\"file:///android_asset/\" page=\"Курортный сезон начнётся раньше.\"", news);

            // From today on: the festival still running, not the evening ten days ago.
            var events = Phone.Do("back", "back", "tap eventsLayout");
            Assert.Contains("Фестиваль вина", events);
            Assert.Contains("Ярмарка ремёсел", events);
            Assert.DoesNotContain("Джазовый вечер", events);
            Assert.DoesNotContain("recoverableExceptionRetryButton", events);

            // Choosing the day two ahead lists only the events running on that day.
            var day = Phone.Do("tap select_date_layout", "date " + DateTime.Today.AddDays(2).ToString("yyyy-MM-dd"), "dialog OK");
            Assert.Contains("Фестиваль вина", day);
            Assert.Contains("Парад яхт", day);
            Assert.DoesNotContain("Концерт органной музыки", day);
            // A day with no events shows a message in place of the list.
            var empty = Phone.Do("tap selected_date_text_view", "date " + DateTime.Today.AddDays(5).ToString("yyyy-MM-dd"), "dialog OK");
            Assert.Contains("recoverableExceptionMessage AppCompatTextView \"В выбранный день\nнет мероприятий\"", empty);
            // Clearing the day brings back all events from today, along with the date prompt.
            var cleared = Phone.Do("tap cancel_date_button");
            Assert.Contains("Выбрать дату", cleared);
            Assert.Contains("Концерт органной музыки", cleared);
            Assert.DoesNotContain("нет мероприятий", cleared);

            var landmark = Phone.Do("back", "tap landmarksLayout", "row recyclerView 0");
            Assert.Contains("article_brief_description_text_view AppCompatTextView \"пгт Гаспра, Алупкинское ш., 9А\"", landmark);
            Assert.Contains("article_source_text_view AppCompatTextView \"Источник: https://crimea-guide.example/401\"", landmark);
            Assert.DoesNotContain("recoverableExceptionRetryButton", landmark);
        }

        [Fact]
        public void ClearingTheChosenDayListsEveryEventFromTodayInOrder()
        {
            Phone.Start();
            Phone.Do("menu menu_common_about", "tap eventsLayout", "tap select_date_layout", "date " + DateTime.Today.AddDays(2).ToString("yyyy-MM-dd"), "dialog OK");

            var cleared = Phone.Do("tap cancel_date_button");

            // Events from today come in date order.
            Assert.Equal(new[] { "Фестиваль вина", "Концерт органной музыки", "Парад яхт", "Ярмарка ремёсел" }, Texts(cleared, "titleTextView"));
        }

        [Fact]
        public void FaqShowsCategoriesThenQuestionsThenTheAnswerAndLeadsToTheFeedbackForm()
        {
            Phone.Start();
            var categories = Phone.Do("menu menu_common_support");
            Assert.Equal(new[] { "Баланс и оплата", "Интернет", "Тарифы" }, Texts(categories, "textView"));

            var questions = Phone.Do("row support_questions_recycler_view 1");
            Assert.Contains("toolbar_title AppCompatTextView \"Интернет\"", questions);
            // The first three textView entries are skipped; the question titles of the chosen
            // category follow them.
            Assert.Equal(new[] { "Как настроить интернет?", "Почему низкая скорость?" }, Texts(questions, "textView").Skip(3));

            var answer = Phone.Do("row support_questions_recycler_view 1");
            Assert.Contains("question_title_text_view AppCompatTextView \"Почему низкая скорость?\"", answer);
            Assert.Contains("question_answer_web_view WebView url=\"file:///android_asset/\" page=\"Проверьте остаток пакета", answer);

            // The button under the answer opens the feedback form.
            Assert.StartsWith(Top + "FeedbackFormFragment", Phone.Do("tap fragment_button"));
        }

        /// <summary>
        /// Routes open a list or an item. An unknown id shows a not-found text, and no route here
        /// shows a retry button.
        /// </summary>
        [Theory]
        [InlineData("events", "EventsFragment", "titleTextView AppCompatTextView \"Ярмарка ремёсел\"")]
        [InlineData("event/304", "EventFragment", "article_brief_description_text_view AppCompatTextView \"Севастополь, Артбухта\"")]
        [InlineData("event/999", "EventFragment", "recoverableExceptionMessage AppCompatTextView \"Здесь должно было быть описание мероприятия, но мы его не нашли\"")]
        [InlineData("questionAnswers", "SupportFragment", "textView AppCompatTextView \"Баланс и оплата\"")]
        [InlineData("questionAnswer/503", "QuestionFragment", "question_title_text_view AppCompatTextView \"Как настроить интернет?\"")]
        [InlineData("questionAnswer/999", "QuestionFragment", "recoverableExceptionMessage AppCompatTextView \"Здесь должен был быть ответ на вопрос, но мы его не нашли\"")]
        public void LinksOpenListsItemsAndTellOfAnUnknownItem(string route, string screen, string text)
        {
            Phone.Start();

            var shown = Phone.Do("route volnaapp://content/" + route);

            Assert.StartsWith(Top + screen, shown);
            Assert.Contains(text, shown);
            Assert.DoesNotContain("recoverableExceptionRetryButton", shown);
        }

        [Theory]
        [InlineData(2, "Феодосия", "Источник: https://crimea-guide.example/403", "https://crimea-guide.example/403")]
        [InlineData(3, null, "Источник: crimea-guide.example/404", null)]
        public void LandmarkFallsBackToItsCityAndOpensOnlyAnAbsoluteSource(int row, string brief, string source, string opened)
        {
            // Adds a landmark with no address or city and a source link without a scheme. The
            // seed's landmark in row 2 shows its city as the brief.
            Start(("articles", "{\"id\": 404, \"title\": \"Мыс Фиолент\", \"description\": \"<p>Мыс.</p>\", \"metadata\": {\"sourceLink\": \"crimea-guide.example/404\"}}"));

            var shown = Phone.Do("menu menu_common_about", "tap landmarksLayout", $"row recyclerView {row}");
            var tapped = Phone.Do("tap article_source_text_view");

            // A missing brief is dumped with no quoted value, ending the line.
            Assert.Contains("article_brief_description_text_view AppCompatTextView" + (brief == null ? "\n" : $" \"{brief}\""), shown);
            Assert.Contains($"article_source_text_view AppCompatTextView \"{source}\"", shown);
            // Only an absolute source link opens on tap; the one without a scheme is shown but
            // opens nothing.
            Assert.Equal(opened != null, tapped.Contains(Phone.Opened + opened));
        }

        /// <summary>Starts as Phone.Start does, with the given items added to the server's content.</summary>
        private static void Start(params (string Route, string Json)[] items)
        {
            // Phone.Start reads the seed path from this variable. The finally block clears it even
            // if the start fails.
            Environment.SetEnvironmentVariable("Seed", Seed(items));
            try
            {
                Phone.Start();
            }
            finally
            {
                Environment.SetEnvironmentVariable("Seed", null);
            }
        }

        /// <summary>
        /// The server restarts with the seed's content and the given item, as if the operator had just published it;
        /// off the app's main thread, where the server's stop would wait for the blocked main loop.
        /// </summary>
        private static void Publish(string route, string json)
        {
            Environment.SetEnvironmentVariable("Seed", Seed((route, json)));
            // Restart runs on its own thread and is joined, so the call returns once the server
            // serves the new seed.
            var restart = new Thread(RemoteServer.Restart);
            restart.Start();
            restart.Join();
            // Cleared so later starts use the plain seed.
            Environment.SetEnvironmentVariable("Seed", null);
        }

        private static string Seed(params (string Route, string Json)[] items)
        {
            // Reads the seed beside the test binaries and appends each item to the array for its
            // route under content. A route missing from content gives a null node, and AsArray
            // then fails.
            var seed = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")));
            foreach (var (route, json) in items)
                seed["content"][route].AsArray().Add(JsonNode.Parse(json));
            // The same temp file is overwritten on every call.
            var path = Path.Combine(Path.GetTempPath(), "seed-content-tests.json");
            // Relaxed escaping keeps Cyrillic and other non-ASCII text as written instead of
            // escape sequences.
            File.WriteAllText(path, seed.ToJsonString(new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
            return path;
        }

        /// <summary>
        /// Counts list rows as lines that start with a title view.
        /// </summary>
        private static int Rows(string screen) => Regex.Matches(screen, "^titleTextView ", RegexOptions.Multiline).Count;

        /// <summary>
        /// Collects the quoted text of each AppCompatTextView line with the given id, in dump
        /// order. Lines with no quoted text are not matched.
        /// </summary>
        private static string[] Texts(string screen, string id) =>
            Regex.Matches(screen, $"^{id} AppCompatTextView \"(.*)\"$", RegexOptions.Multiline).Select(x => x.Groups[1].Value).ToArray();
    }
}
