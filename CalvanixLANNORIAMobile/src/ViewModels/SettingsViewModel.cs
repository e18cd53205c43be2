/*
 * Backs a settings screen: it shows the stored main user's phone number, keeps the remember-user
 * choice in Settings, and changes the password. Both password fields are checked by validators
 * built in the constructor. Once a field shows an error message, each edit of it re-runs its
 * validator so the message follows the input. UpdatePasswordAsync runs all validators first and
 * calls the authorization service only if they all pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Helpers;
using Calvanix.LANNORIA.Mobile.Helpers.Validation;
using Calvanix.LANNORIA.Mobile.Interfaces;

namespace Calvanix.LANNORIA.Mobile.ViewModels
{
	using Settings = Calvanix.LANNORIA.Mobile.Helpers.Settings;

	public class SettingsViewModel : BaseViewModel
	{
		private readonly IAuthorizationService _authorizationService = ServiceLocator.Instance.Get<IAuthorizationService>();

		public string _phoneNumber;
		public string PhoneNumber
		{
			get => _phoneNumber;
			set => this.RaiseAndSetIfChanged(ref _phoneNumber, value);
		}

		/// <summary>
		/// Starts from the persisted value, and the setter writes each change back to Settings
		/// before raising it.
		/// </summary>
		private bool _rememberUser = Settings.RememberMainUser;

		public bool RememberUser
		{
			get => _rememberUser;
			set
			{
				Settings.RememberMainUser = value;
				this.RaiseAndSetIfChanged(ref _rememberUser, value);
			}
		}

		#region Password

		private string _oldPassword;
		public string CurrentPassword
		{
			get => _oldPassword;
			set
			{
				this.RaiseAndSetIfChanged(ref _oldPassword, value);

				// Re-validates only while an error is already shown, so typing into a field with
				// no message raises none until a full check runs.
				if (CurrentPasswordValidationMessage.IsPresent() && _validators.TryGetValue(nameof(CurrentPassword), out var validator))
				{
					validator.Run();
				}
			}
		}

		private string _oldPasswordValidationMessage;
		public string CurrentPasswordValidationMessage
		{
			get => _oldPasswordValidationMessage;
			set => this.RaiseAndSetIfChanged(ref _oldPasswordValidationMessage, value);
		}

		private string _newPassword;
		public string NewPassword
		{
			get => _newPassword;
			set
			{
				this.RaiseAndSetIfChanged(ref _newPassword, value);

				if (NewPasswordValidationMessage.IsPresent() && _validators.TryGetValue(nameof(NewPassword), out var validator))
				{
					validator.Run();
				}
			}
		}

		private string _newPasswordValidationMessage;
		public string NewPasswordValidationMessage
		{
			get => _newPasswordValidationMessage;
			set => this.RaiseAndSetIfChanged(ref _newPasswordValidationMessage, value);
		}

		#endregion

		#region Validation

		private readonly Dictionary<string, Validator> _validators;

		#endregion

		public SettingsViewModel()
		{
			if (Settings.MainUser is { } user)
			{
				PhoneNumber = user.TelephoneNumber.ToString(StringFormat.TelephoneNumber);
			}

			// Keyed by property name so each setter can find its own validator. The failure
			// callback shows the first message in the list it receives, and the success callback
			// clears it. For NewPassword, "abc123" passes every rule, "abcdef" fails only the last
			// rule because it has no digit, and "abc_12" fails the Latin-and-digits-only rule
			// because of the underscore, as well as the last rule.
			_validators = new Dictionary<string, Validator>
			{
				{
					nameof(CurrentPassword),
					new Validator()
						.For(() => CurrentPassword)
						.Add(new HasValueValidationRule { Message = _stringResources.RequiredFieldValidationError })
						.Add(new PredicateValidationRule(x => x?.Length >= 4) { Message = _stringResources.InvalidPasswordValidationError })
						.OnFailure(x => CurrentPasswordValidationMessage = x.FirstOrDefault()?.Message)
						.OnSuccess(() => CurrentPasswordValidationMessage = null)
				},
				{
					nameof(NewPassword),
					new Validator()
						.For(() => NewPassword)
						.Add(new HasValueValidationRule { Message = _stringResources.RequiredFieldValidationError })
						.Add(new PredicateValidationRule(x => x?.Length >= 6) { Message = _stringResources.InvalidPasswordLengthValidationError })
						.Add(new PredicateValidationRule(x => x?.Length >= 6 && x?.Length <= 26) { Message = _stringResources.InvalidPasswordLengthMaxValidationError })
						.Add(new PredicateValidationRule(x => new RegexValidationRule(@"^[a-z0-9]+$", RegexOptions.IgnoreCase).IsTrueFor(x)) { Message = _stringResources.InvalidPasswordOnlyLatinDigitValidationError })
						.Add(new PredicateValidationRule(x => new RegexValidationRule(@"^(?=.*[A-Za-z])(?=.*\d)[A-Za-z\d]{6,26}$", RegexOptions.IgnoreCase).IsTrueFor(x)) { Message = _stringResources.InvalidPasswordOneLatinDigitValidationError })
						.OnFailure(x => NewPasswordValidationMessage = x.FirstOrDefault()?.Message)
						.OnSuccess(() => NewPasswordValidationMessage = null)
				}
			};
		}

		public async Task UpdatePasswordAsync()
		{
			// ToList forces every validator to run, so each invalid field gets its message; All on
			// its own would stop at the first false. Failing validation throws instead of
			// returning, so the caller has to catch it.
			if (!_validators.Values.Select(x => x.Run()).ToList().All(x => x))
			{
				throw new InvalidOperationException();
			}

			try
			{
				await _authorizationService.UpdatePasswordAsync(Settings.Authorization.Username, CurrentPassword, NewPassword);
			}
			catch (Exception exception)
			{
				// The exception is handled here for display and then rethrown, so the caller still
				// learns that the update failed.
				HandleAuthorizationException(exception);
				throw;
			}
		}

		private void HandleAuthorizationException(Exception exception)
		{
			// InvalidGrant is shown as a wrong current password next to that field rather than as
			// a general error.
			if ((exception as Exceptions.AuthorizationException)?.Code == Exceptions.AuthorizationExceptionCode.InvalidGrant)
			{
				CurrentPasswordValidationMessage = _stringResources.InvalidPasswordValidationError;
				return;
			}

			HandleThrownException(exception, default);
		}
	}
}
