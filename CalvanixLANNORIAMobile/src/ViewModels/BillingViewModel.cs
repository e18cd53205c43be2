/*
 * Validates the e-mail address and asks the account service to mail the bill of the signed-in
 * number for the chosen period. Failures are reported through BaseViewModel.HandleThrownException.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Calvanix.LANNORIA.Mobile.Helpers;
using Calvanix.LANNORIA.Mobile.Helpers.Validation;
using Calvanix.LANNORIA.Mobile.Interfaces;

namespace Calvanix.LANNORIA.Mobile.ViewModels
{
    /// <summary>
    /// Orders the bill of the current number for a period; the server sends it to the e-mail.
    /// </summary>
    public class BillingViewModel : BaseViewModel
    {
        private readonly IAccountService _accountService = ServiceLocator.Instance.Get<IAccountService>();
        private readonly Validator _emailValidator;
        /// <summary>
        /// Starts from the address last used successfully, which GetReportDownloadLinkAsync stores
        /// back into Settings.
        /// </summary>
        private string _email = Settings.Email;
        private string _emailValidationMessage;
        /// <summary>
        /// Both ends of the period start at today, so an untouched form asks for a single day.
        /// </summary>
        private DateTime _startDateTime = DateTime.Today;
        private DateTime _endDateTime = DateTime.Today;

        public string Email
        {
            get => _email;
            set => RaiseAndSetIfChanged(ref _email, value);
        }

        public string EmailValidationMessage
        {
            get => _emailValidationMessage;
            set => RaiseAndSetIfChanged(ref _emailValidationMessage, value);
        }

        public DateTime StartDateTime
        {
            get => _startDateTime;
            set => RaiseAndSetIfChanged(ref _startDateTime, value);
        }

        public DateTime EndDateTime
        {
            get => _endDateTime;
            set => RaiseAndSetIfChanged(ref _endDateTime, value);
        }

        public BillingViewModel()
        {
            // Email must have a value and must then match FeedbackViewModel.EmailPattern. A null
            // is matched as an empty string, so the regex never receives null. The first reported
            // failure's message is shown, and success clears it.
            _emailValidator = new Validator()
                .For(() => Email)
                .Add(new HasValueValidationRule { Message = _stringResources.RequiredFieldValidationError })
                .Add(new PredicateValidationRule(x => new RegexValidationRule(FeedbackViewModel.EmailPattern).IsTrueFor(x ?? "")) { Message = _stringResources.InvalidEmailValidationError })
                .OnFailure(x => EmailValidationMessage = x.FirstOrDefault()?.Message)
                .OnSuccess(() => EmailValidationMessage = null);
        }

        /// <summary>
        /// Sends nothing while the e-mail is invalid; a used e-mail is remembered for next time.
        /// </summary>
        public async Task GetReportDownloadLinkAsync(CancellationToken cancellationToken = default)
        {
            // A failed check has already set EmailValidationMessage through OnFailure, so
            // returning is enough.
            if (!_emailValidator.Run())
            {
                return;
            }

            try
            {
                // Dates go out as year-month-day with the invariant culture, so the device's
                // locale cannot change the digits, separators or calendar.
                await _accountService.RequestBillingAsync(Settings.CurrentUsername, Email,
                    StartDateTime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                    EndDateTime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), cancellationToken);

                // Reached only when the request did not throw, so an address the server rejected
                // is not remembered.
                Settings.Email = Email;
            }
            catch (Exception exception)
            {
                HandleThrownException(exception);
            }
        }
    }
}
