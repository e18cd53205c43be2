/*
 * Checks view-model behaviour without any screen: the phone-number rule, field checks and username
 * derivation on sign-in, paging in ItemListViewModel against the static PagedContentService, and
 * how BaseViewModel turns exceptions into the text it shows. Expected messages are written as
 * nameof of Texts members. The exception test sets Settings values and resets them at its end, so
 * later tests start signed out.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Calvanix.LANNORIA.Mobile.Exceptions;
using Calvanix.LANNORIA.Mobile.Helpers;
using Calvanix.LANNORIA.Mobile.Helpers.Validation;
using Authorization = Calvanix.LANNORIA.Mobile.Models.AuthorizationService.Authorization;
using Calvanix.LANNORIA.Mobile.ViewModels;
using Xunit;

namespace CalvanixLANNORIAMobile.Tests.Core
{
    public class ViewModelTests
    {
        /// <summary>
        /// Ten digits must follow the country code, written as +7 or a leading 8. Only eight
        /// digits, or a letter among them, fails.
        /// </summary>
        [Theory]
        [InlineData("+7 (978) 123-45-67", true)]
        [InlineData("89781234567", true)]
        [InlineData("+7", false)]
        [InlineData("+7 978 123-45", false)]
        [InlineData("+7 978 123-45-6x", false)]
        public void PhoneNumberRuleTakesTenDigitsAfterTheCountryCode(string value, bool valid)
        {
            Assert.Equal(valid, new PhoneNumberValidationRule().IsTrueFor(value));
        }

        [Fact]
        public void AuthorizationChecksEveryFieldAndStripsTheCountryCode()
        {
            var viewModel = new AuthorizationViewModel();

            // With both fields empty, each field gets its own message: an invalid number and a
            // required password.
            Assert.False(viewModel.CheckLoginValue());
            Assert.Equal(nameof(Texts.InvalidPhoneNumberValidationError), viewModel.PhoneNumberValidationMessage);
            Assert.Equal(nameof(Texts.RequiredFieldValidationError), viewModel.PasswordValidationMessage);

            // Once a message shows, each edit checks the field again.
            viewModel.PhoneNumber = "+7 (978) 123-45-67";
            viewModel.Password = "secret";
            Assert.Null(viewModel.PhoneNumberValidationMessage);
            Assert.Null(viewModel.PasswordValidationMessage);
            Assert.True(viewModel.CheckLoginValue());
            // Username keeps only the ten digits after the country code.
            Assert.Equal("9781234567", viewModel.Username);
        }

        /// <summary>
        /// Only the leading country digit goes. In "8 (778) ..." the 8 is dropped and the 7 that
        /// opens the area code stays.
        /// </summary>
        [Theory]
        [InlineData("+7 (812) 345-67-89", "8123456789")]
        [InlineData("8 (778) 123-45-67", "7781234567")]
        public void OnlyTheCountryCodeIsStrippedFromTheNumber(string phoneNumber, string username)
        {
            Assert.Equal(username, new AuthorizationViewModel { PhoneNumber = phoneNumber }.Username);
        }

        [Fact]
        public async Task ItemListLoadsPageAfterPageUntilTheTotal()
        {
            // Five items are served in pages, and Requests counts each fetch.
            PagedContentService.Items = Enumerable.Range(1, 5).Select(x => x.ToString()).ToList();
            PagedContentService.Requests = 0;
            // With a page size of 2, the five items arrive as 2, 2 and 1. The refresh and two
            // loads make three requests; the third load fetches nothing once the total is reached.
            var viewModel = new ItemListViewModel<object>("news", "publishDate&desc", 2);

            await viewModel.RefreshAsync();
            Assert.Equal(new[] { "1", "2" }, viewModel.Items.Select(x => x.Title));

            await viewModel.LoadMoreAsync();
            await viewModel.LoadMoreAsync();
            await viewModel.LoadMoreAsync();
            Assert.Equal(new[] { "1", "2", "3", "4", "5" }, viewModel.Items.Select(x => x.Title));
            Assert.Equal(3, PagedContentService.Requests);
            Assert.False(viewModel.IsRefreshing);
        }

        [Fact]
        public async Task ThrownExceptionsBecomeTexts()
        {
            var viewModel = new BaseViewModel();
            // Builds the exception from a response with no body, so only the status and the method
            // decide the text.
            async Task<ApiException> Reply(HttpStatusCode status, HttpMethod method) =>
                await ApiException.CreateAsync(new System.Uri("https://mapi.example/x"), method, new HttpResponseMessage(status), authenticationType: AuthenticationType.Bearer);

            // A 500 on a read maps to the general server warning and a 400 on a POST to the
            // sending-data warning. A caller's table overrides the text for its status, and a
            // transport failure maps to the no-internet warning.
            viewModel.HandleThrownException(await Reply(HttpStatusCode.InternalServerError, HttpMethod.Get));
            Assert.Equal(nameof(Texts.GeneralServerErrorWarning), viewModel.ExceptionThrown);
            viewModel.HandleThrownException(await Reply(HttpStatusCode.BadRequest, HttpMethod.Post));
            Assert.Equal(nameof(Texts.ErrorSendingDataWarning), viewModel.ExceptionThrown);
            viewModel.HandleThrownException(await Reply(HttpStatusCode.NotFound, HttpMethod.Get), new Dictionary<HttpStatusCode, string> { { HttpStatusCode.NotFound, "нет" } });
            Assert.Equal("нет", viewModel.ExceptionThrown);
            viewModel.HandleThrownException(new HttpRequestException());
            Assert.Equal(nameof(Texts.NoInternetAccessWarning), viewModel.ExceptionThrown);

            // A 403 while a linked number is shown sends the screen back to the main number.
            Settings.Authorization = new Authorization { Username = "9780000001" };
            Settings.CurrentUsername = "9780000002";
            Assert.False(viewModel.IsSwitchToMainUser);
            viewModel.HandleThrownException(await Reply(HttpStatusCode.Forbidden, HttpMethod.Get));
            Assert.True(viewModel.IsSwitchToMainUser);
            // Settings is static, so resetting it keeps later tests from starting as this user.
            Settings.Authorization = null;
            Settings.CurrentUsername = null;
        }
    }
}
