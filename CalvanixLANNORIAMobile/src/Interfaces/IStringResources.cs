/*
 * Supplies display strings in three groups: the app directory; warning texts for connectivity,
 * server, loading, sending and not-found errors; and validation messages for email, phone,
 * password and required fields. Every member is get-only, so consumers can read the text but never
 * change it.
 */
namespace Calvanix.LANNORIA.Mobile.Interfaces
{
  public interface IStringResources
  {
    #region Application

    string AppDirectory { get; }

    #endregion
    
    #region Warnings

    string InternetConnectionRestoredMessage { get; }
    
    string NoInternetAccessWarning { get; }
    
    string GeneralErrorWarning { get; }
    
    string GeneralServerErrorWarning { get; }

    string ErrorLoadingDataWarning { get; }
    
    string ErrorSendingDataWarning { get; }
    
    string ErrorSendingPasswordWarning { get; }

    string QuestionNotFoundWarning { get; }

    string PlanNotFoundWarning { get; }

    string ServiceNotFoundWarning { get; }

    string LandmarkNotFoundWarning { get; }

    string EventNotFoundWarning { get; }

    string ArticleNotFoundWarning { get; }

    #endregion

    #region Validation Errors

    string InvalidEmailValidationError { get; }
    
    string InvalidPhoneNumberValidationError { get; }
    
    string InvalidPasswordValidationError { get; }
    
    /// <summary>
    /// The password length limits and the Latin and digit rules each have their own message, so a
    /// validator can report exactly which rule failed.
    /// </summary>
    string InvalidPasswordLengthValidationError { get; }
    
    string InvalidPasswordLengthMaxValidationError { get; }
    
    string InvalidPasswordOnlyLatinDigitValidationError { get; }
    
    string InvalidPasswordOneLatinDigitValidationError { get; }
    
    string RequiredFieldValidationError { get; }

    #endregion
  }
}
