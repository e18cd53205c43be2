/*
 * Drives the support screen: it loads the hotline numbers from the link service, then validates
 * and sends the feedback form. Three validators, keyed by the property they check, write their
 * messages into the matching validation-message properties, and IsValid runs them all.
 * SendFeedbackAsync posts the fields through IFeedbackService and puts any failure text into
 * ExceptionThrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Helpers;
using Calvanix.LANNORIA.Mobile.Helpers.Validation;
using Calvanix.LANNORIA.Mobile.Interfaces;
using Calvanix.LANNORIA.Mobile.Models;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.FeedbackService;

namespace Calvanix.LANNORIA.Mobile.ViewModels
{
    /// <summary>
    /// Support screen: the hotline numbers and the feedback form.
    /// </summary>
    public class FeedbackViewModel : BaseViewModel
    {
        public const string EmailPattern = @"^[^@\s]+@[^@\s]+\.[^@\s]+$";

        /// <summary>
        /// Keyed by nameof of each checked property, so each entry names the field it guards.
        /// </summary>
        private readonly Dictionary<string, Validator> _validators;
        /// <summary>
        /// Filled by RefreshTelephoneNumbersAsync from the link service.
        /// </summary>
        private string _tollFreeTelephoneNumber;
        private string _calrivikTelephoneNumber;
        private string _phoneNumber;
        private string _phoneNumberValidationMessage;
        /// <summary>
        /// Prefilled with the address that BillingViewModel saves after a successful bill request.
        /// </summary>
        private string _email = Settings.Email;
        private string _emailValidationMessage;
        private string _name;
        private string _userMessage;
        private string _userMessageValidationMessage;

        public string TollFreeTelephoneNumber
        {
            get => _tollFreeTelephoneNumber;
            set => RaiseAndSetIfChanged(ref _tollFreeTelephoneNumber, value);
        }

        public string CalrivikTelephoneNumber
        {
            get => _calrivikTelephoneNumber;
            set => RaiseAndSetIfChanged(ref _calrivikTelephoneNumber, value);
        }

        public string PhoneNumber
        {
            get => _phoneNumber;
            set => RaiseAndSetIfChanged(ref _phoneNumber, value);
        }

        public string PhoneNumberValidationMessage
        {
            get => _phoneNumberValidationMessage;
            set => RaiseAndSetIfChanged(ref _phoneNumberValidationMessage, value);
        }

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

        public string Name
        {
            get => _name;
            set => RaiseAndSetIfChanged(ref _name, value);
        }

        public string UserMessage
        {
            get => _userMessage;
            set => RaiseAndSetIfChanged(ref _userMessage, value);
        }

        public string UserMessageValidationMessage
        {
            get => _userMessageValidationMessage;
            set => RaiseAndSetIfChanged(ref _userMessageValidationMessage, value);
        }

        /// <summary>
        /// The theme text sent with the message.
        /// </summary>
        public string Theme { get; set; }

        /// <summary>
        /// Checks every field, so each shows its own message.
        /// </summary>
        public bool IsValid => _validators.Values.Select(x => x.Run()).ToList().All(x => x);

        public FeedbackViewModel()
        {
            // Phone number and message are required, and the phone number must also pass
            // PhoneNumberValidationRule. Each OnSuccess clears its message, so a corrected field
            // loses its error.
            _validators = new Dictionary<string, Validator>
            {
                {
                    nameof(PhoneNumber),
                    new Validator()
                        .For(() => PhoneNumber)
                        .Add(new HasValueValidationRule { Message = _stringResources.RequiredFieldValidationError })
                        .Add(new PhoneNumberValidationRule { Message = _stringResources.InvalidPhoneNumberValidationError })
                        .OnFailure(x => PhoneNumberValidationMessage = x.FirstOrDefault()?.Message)
                        .OnSuccess(() => PhoneNumberValidationMessage = null)
                },
                {
                    // The e-mail may be left out, but a given one must be valid.
                    nameof(Email),
                    new Validator()
                        .For(() => Email)
                        .Add(new PredicateValidationRule(x => x.IsMissing() || new RegexValidationRule(EmailPattern).IsTrueFor(x)) { Message = _stringResources.InvalidEmailValidationError })
                        .OnFailure(x => EmailValidationMessage = x.FirstOrDefault()?.Message)
                        .OnSuccess(() => EmailValidationMessage = null)
                },
                {
                    nameof(UserMessage),
                    new Validator()
                        .For(() => UserMessage)
                        .Add(new HasValueValidationRule { Message = _stringResources.RequiredFieldValidationError })
                        .OnFailure(x => UserMessageValidationMessage = x.FirstOrDefault()?.Message)
                        .OnSuccess(() => UserMessageValidationMessage = null)
                }
            };
        }

        public async Task RefreshTelephoneNumbersAsync(CancellationToken cancellationToken = default)
        {
            var linkService = ServiceLocator.Instance.Get<ILinkService>();

            // Awaited first, so the reads below come after the load.
            await linkService.LoadSafelyAsync(cancellationToken);

            TollFreeTelephoneNumber = linkService.Get(LinkType.TollFreeSupportTelephoneNumber);
            CalrivikTelephoneNumber = linkService.Get(LinkType.CalrivikSupportTelephoneNumber);
        }

        /// <summary>
        /// True when the server took the message; errors go to ExceptionThrown.
        /// </summary>
        public async Task<bool> SendFeedbackAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                // The fields go out as they stand; Name and Theme may be null, and this method
                // does not run the validators itself.
                var result = await ServiceLocator.Instance.Get<IFeedbackService>().PostAsync(new Feedback
                {
                    PhoneNumber = PhoneNumber,
                    Email = Email,
                    Name = Name,
                    Theme = Theme,
                    Message = UserMessage
                }, cancellationToken);

                // A null result, or a Success that is false or null, counts as refused: the
                // server's message is shown if it sent one, else the general sending error.
                if (result?.Success != true)
                {
                    // Set directly, so unlike HandleThrownException this leaves AppException
                    // unchanged and logs nothing.
                    ExceptionThrown = result?.Message ?? _stringResources.ErrorSendingDataWarning;
                    return false;
                }

                return true;
            }
            catch (Exception exception)
            {
                // Request and network errors become screen text there; cancellation shows nothing,
                // and the method still returns false.
                HandleThrownException(exception);
                return false;
            }
        }
    }
}
