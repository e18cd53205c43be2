/*
 * Walks through the support menu, the feedback form and the about screen without signing in. The
 * feedback tests read RemoteServer.Store.Feedback to confirm what was sent, and the Error helper
 * pulls each field's validation message out of the screen dump.
 */
using System.Linq;
using CalvanixLANNORIAMobile.Tests.Remote;
using Xunit;

namespace CalvanixLANNORIAMobile.Tests.Jobs
{
    [Collection(nameof(Phone))]
    public class SupportTests
    {
        [Fact]
        public void SupportShowsTheServersHotlinesAndItsItemsOpenTheFormsFaqAndAbout()
        {
            Phone.Start();
            var screen = Phone.Do("menu menu_common_feedback_form");

            Assert.Contains("toll_free_telephone_number_text_view AppCompatTextView \"8 800 100-00-00\"", screen);
            Assert.Contains("calrivik_telephone_number_text_view AppCompatTextView \"+7 978 000-00-00\"", screen);
            // General contact opens the form without a preset theme, while the outage and bug
            // items preset theirs; each later step goes back to the support menu first.
            Assert.DoesNotContain("tv_predefined_theme", Phone.Do("tap contact_support_layout"));
            Assert.Contains("tv_predefined_theme AppCompatTextView \"Сообщить о неполадке связи\"", Phone.Do("back", "tap report_outage_layout"));
            Assert.Contains("tv_predefined_theme AppCompatTextView \"Сообщить об ошибке в приложении\"", Phone.Do("back", "tap report_bug_layout"));
            Assert.Contains("/ SupportFragment", Phone.Do("back", "tap frequently_asked_questions_layout"));
            Assert.Contains("/ AboutFragment", Phone.Do("back", "tap about_app_layout"));
        }

        [Fact]
        public void FeedbackIsSentWithItsThemeAndTheSuccessDialogClosesTheForm()
        {
            Phone.Start();
            Phone.Do("route volnaapp://content/feedbackForm/0", "tap report_bug_layout", "type phone_number_input +7 978 000-00-05",
                "type email_input anna@mail.example", "type name_input Анна", "type message_input Приложение закрывается");

            var screen = Phone.Do("tap submit_button");

            Assert.Contains("== dialog: Готово Спасибо! Ваше сообщение отправлено.", screen);
            // Exactly one request reaches the server, and it carries the shorter theme Ошибка в
            // приложении, not the longer label shown on the form.
            var feedback = Assert.IsType<MiddleApi.FeedbackRequest>(Assert.Single(RemoteServer.Store.Feedback));
            Assert.Equal(new MiddleApi.FeedbackRequest("+7 978 000-00-05", "anna@mail.example", "Анна", "Ошибка в приложении", "Приложение закрывается"), feedback);
            screen = Phone.Do("dialog OK");
            Assert.Contains("== NavigationDrawerActivity / FeedbackFragment", screen);
            // Closing the success dialog also closes the form, leaving its host screen without the
            // submit button.
            Assert.DoesNotContain("submit_button", screen);
        }

        /// <summary>
        /// In the first row all fields are empty, and only the email stays free of errors. In the
        /// second, a nine-digit number and a malformed address fail while the message passes.
        /// </summary>
        [Theory]
        [InlineData("", "", "", "Обязательное поле", null, "Обязательное поле")]
        [InlineData("978000005", "anna@mail", "Привет", "Неверный номер телефона", "Неверный адрес e-mail", null)]
        public void InvalidFieldsShowTheirMessagesAndNothingIsSent(string phone, string email, string message, string phoneError, string emailError, string messageError)
        {
            Phone.Start();
            var lines = Phone.Do("menu menu_common_feedback_form", "tap contact_support_layout", $"type phone_number_input {phone}",
                $"type email_input {email}", $"type message_input {message}", "tap submit_button").Split('\n');

            Assert.Equal(phoneError, Error(lines, "phone_number_input_layout"));
            Assert.Equal(emailError, Error(lines, "email_input_layout"));
            Assert.Equal(messageError, Error(lines, "message_input_layout"));
            Assert.Empty(RemoteServer.Store.Feedback);
        }

        /// <summary>
        /// Finds the one line for the field, matching the id followed by a space so a longer id
        /// with the same start cannot match. It returns the text after error= without its closing
        /// quote, or null when the line has no error. Single throws if the field appears no times
        /// or several times.
        /// </summary>
        private static string Error(string[] lines, string id) =>
            lines.Single(x => x.StartsWith(id + " ")).Split("error=\"").ElementAtOrDefault(1)?.TrimEnd('"');

        [Fact]
        public void AboutShowsTheVersionOpensThePartnersLinksAndTheReviewForm()
        {
            Phone.Start();
            var screen = Phone.Do("menu menu_common_feedback_form", "tap about_app_layout");

            Assert.Contains("versionTextView AppCompatTextView \"Версия 1.0\"", screen);
            // EndsWith holds because the opened link is the last line of this dump.
            Assert.EndsWith(Phone.Opened + "https://partner.example", Phone.Do("tap calvanixImageView"));
            Assert.Contains(Phone.Opened + "https://gismeteo.example/crimea", Phone.Do("tap gismeteoImageView"));
            Assert.Contains("tv_predefined_theme AppCompatTextView \"Отзыв о приложении\"", Phone.Do("tap feedbackCardView"));
        }
    }
}
