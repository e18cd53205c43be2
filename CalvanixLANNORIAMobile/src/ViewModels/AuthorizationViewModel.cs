/*
 * Backs a phone-and-password sign-in screen: it holds the entered phone number and password,
 * checks them through a per-field validator table, and calls the authorization service to log in,
 * log out, request a password or add an account. Each validator writes its first failure into a
 * message property that the view can show, and clears it on success. Expected server rejections
 * are turned into field messages and the exception is then rethrown, so callers still see the
 * failure. Password requests are throttled by a one-minute interval counted from the send time
 * stored in Settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using Calvanix.LANNORIA.Mobile.Exceptions;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Helpers;
using Calvanix.LANNORIA.Mobile.Helpers.Validation;
using Calvanix.LANNORIA.Mobile.Interfaces;
using Calvanix.LANNORIA.Mobile.Models;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.AccountService;
using AuthorizationException = Calvanix.LANNORIA.Mobile.Exceptions.AuthorizationException;

namespace Calvanix.LANNORIA.Mobile.ViewModels
{
    public class AuthorizationViewModel : BaseViewModel
    {
        /// <summary>
        /// Keyed by property name, and filled once in the constructor. The PhoneNumber and Password
        /// setters look up their own validator here by nameof.
        /// </summary>
        private readonly Dictionary<string, Validator> _validators;
        private readonly IAuthorizationService _authorizationService = ServiceLocator.Instance.Get<IAuthorizationService>();
        private string _phoneNumber;
        private string _phoneNumberValidationMessage;
        private string _password;
        private string _passwordValidationMessage;
        private bool _shouldRemember = true;
        private string _howToJoinLink;
        /// <summary>
        /// The length of the password request cooldown that PasswordRequestTimeout counts down
        /// from.
        /// </summary>
        private TimeSpan _passwordRequestInterval = TimeSpan.FromMinutes(1);

        public string PhoneNumber
        {
            get => _phoneNumber;
            set
            {
                RaiseAndSetIfChanged(ref _phoneNumber, value);

                // A field is re-checked only while it already shows a message. Typing does not
                // raise errors before the first submit, but once an error is shown, each edit
                // re-runs the validator, so the message updates or clears as the user fixes the
                // input.
                if (PhoneNumberValidationMessage.IsPresent() && _validators.TryGetValue(nameof(PhoneNumber), out var validator))
                {
                    validator.Run();
                }
            } 
        }

        public string PhoneNumberValidationMessage
        {
            get => _phoneNumberValidationMessage;
            set => RaiseAndSetIfChanged(ref _phoneNumberValidationMessage, value);
        }

        public string Username
        {
            // Keeps only digits, then strips the one leading '7' or '8' of the country code. For
            // example "+7 (912) 345-67-89" gives "9123456789", and "+7 (812) 345-67-89" gives
            // "8123456789".
            get => new Regex(@"^[78]").Replace(new Regex(@"[^\d]+").Replace(PhoneNumber ?? "", ""), "");
        }

        public string Password
        {
            get => _password;
            set
            {
                RaiseAndSetIfChanged(ref _password, value);

                if (PasswordValidationMessage.IsPresent() && _validators.TryGetValue(nameof(Password), out var validator))
                {
                    validator.Run();
                }
            }
        }

        public string PasswordValidationMessage
        {
            get => _passwordValidationMessage;
            set => RaiseAndSetIfChanged(ref _passwordValidationMessage, value);
        }

        public bool ShouldRemember
        {
            get => _shouldRemember;
            set => RaiseAndSetIfChanged(ref _shouldRemember, value);
        }

        public string HowToJoinLink
        {
            get => _howToJoinLink;
            set => RaiseAndSetIfChanged(ref _howToJoinLink, value);
        }

        public int PasswordRequestTimeout
        {
            get
            {
                // Both times are converted to UTC before subtracting, so a stored local time is
                // compared on the same basis as the current time.
                var delta = DateTime.Now.ToUniversalTime() - Settings.PasswordSentAt.ToUniversalTime();

                // Whole seconds left, truncated. With the one-minute interval, a delta of 0.5 s
                // leaves 59.5 s and yields 59, and a delta of exactly 0 yields 60.
                return delta > _passwordRequestInterval ? 0 : (int)(_passwordRequestInterval - delta).TotalSeconds;
            }
        }

        public AuthorizationViewModel()
        {
            var user = Settings.MainUser;

            // The backing field is set directly, so construction raises no change notification and
            // runs no validation. The "+7" prefix is removed again by Username, so "+7" plus
            // "9123456789" gives back "9123456789".
            _phoneNumber = user == null ? "+7" : "+7" + user.TelephoneNumber;

            // Rules run in the order they are added, and OnFailure keeps only the first failure.
            // An empty phone number therefore shows the required-field message rather than the
            // format message.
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
                    nameof(Password),
                    new Validator()
                        .For(() => Password)
                        .Add(new HasValueValidationRule { Message = _stringResources.RequiredFieldValidationError })
                        .OnFailure(x => PasswordValidationMessage = x.FirstOrDefault()?.Message)
                        .OnSuccess(() => PasswordValidationMessage = null)
                }
            };
        }

        public async Task RefreshAsync(CancellationToken cancellationToken = default)
        {
            var linkService = ServiceLocator.Instance.Get<ILinkService>();

            // Links are loaded before the lookup, so Get reads the set that was just loaded.
            await linkService.LoadSafelyAsync(cancellationToken);

            HowToJoinLink = linkService.Get(LinkType.HowToJoin);
        }

        public async Task LoginAsync(CancellationToken cancellationToken = default)
        {
            // Both validators run here, so both fields show their messages. Invalid input stops
            // the call with an InvalidOperationException before the service is reached.
            if (!CheckLoginValue())
            {
                throw new InvalidOperationException();
            }

            try
            {
                await _authorizationService.LoginAsync(Username, Password, ShouldRemember, cancellationToken);
            }
            catch (AuthorizationException authorizationException) when (authorizationException.Code == AuthorizationExceptionCode.InvalidGrant)
            {
                // An invalid grant is shown on the password field, preferring the server's text
                // over the generic resource string. It skips HandleThrownException, so it is not
                // also reported as a general error.
                PasswordValidationMessage = authorizationException.Message.IsPresent() ? 
                    authorizationException.Message : 
                    _stringResources.InvalidPasswordValidationError;

                throw;
            }
            catch (Exception exception)
            {
                // Any other failure goes to the base handler first and is then rethrown unchanged.
                HandleThrownException(exception);

                throw;
            }
        }

        public async Task LogoutAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                await _authorizationService.LogoutAsync(cancellationToken);
            }
            catch (Exception exception)
            {
                HandleThrownException(exception);

                throw;
            }
        }

        public async Task SendPasswordAsync(CancellationToken cancellationToken = default)
        {
            // During the cooldown the call returns quietly without throwing. For example, 20 s
            // after the last send the timeout is 40, so nothing is sent.
            if (PasswordRequestTimeout > 0)
            {
                return;
            }

            // Clears any old password error, since a new password is about to be requested.
            PasswordValidationMessage = null;

            // Only the phone number is checked here, because no password is needed to request one.
            if (!_validators[nameof(PhoneNumber)].Run())
            {
                throw new InvalidOperationException();
            }

            try
            {
                await _authorizationService.RequestPasswordAsync(Username, cancellationToken);

                // The timestamp is set only after the request succeeds, so a failed request does
                // not start the cooldown.
                Settings.PasswordSentAt = DateTime.Now;
            }
            catch (ApiException apiException) when (apiException.StatusCode == HttpStatusCode.BadRequest)
            {
                // A 400 body is read as a Failure. Its reason is shown on the phone field if
                // present; otherwise a generic warning goes to ExceptionThrown.
                var failure = apiException.GetDeserializedContentOrDefault<Failure>();
                var reason = failure?.Reason;

                if (reason.IsPresent())
                {
                    PhoneNumberValidationMessage = reason;
                }
                else
                {
                    ExceptionThrown = _stringResources.ErrorSendingPasswordWarning;
                }

                throw;
            }
            catch (Exception exception)
            {
                HandleThrownException(exception);

                throw;
            }
        }

        public bool CheckLoginValue()
        {
            // Both validators run before their results are combined. The && below does not
            // short-circuit the second run, so both fields get their messages.
            var isPhoneNumberValid = _validators[nameof(PhoneNumber)].Run();
            bool isPasswordValid = _validators[nameof(Password)].Run();

            return isPhoneNumberValid && isPasswordValid;
        }

        public async Task AddAccountAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                await _authorizationService.AddAccountBundle(Username, Password, cancellationToken);
            }
            catch (ApiException apiException) when (apiException.GetDeserializedContentOrDefault<ResponseResult>().IsPresent())
            {
                // The exception filter has already checked that the body parses, so the result is
                // used without a null check. The message comes from Header first, then Message,
                // then the invalid-password resource string.
                var result = apiException.GetDeserializedContentOrDefault<ResponseResult>();

                PasswordValidationMessage = result.Header.IsPresent() ? result.Header : result.Message.IsPresent() ? result.Message : _stringResources.InvalidPasswordValidationError;

                throw;
            }
            catch (Exception exception)
            {
                // Failures without a readable body fall through to the base handler and are
                // rethrown.
                HandleThrownException(exception);

                throw;
            }
        }
    }
}
