/*
 * Supplies Android text for the shared string-resource interface, reading each message from the
 * app's string resources through whichever activity is current when the property is read. Every
 * message property is an expression body, so the lookup repeats on each access instead of being
 * cached. The text therefore follows the current activity's configuration, and a current activity
 * must be available whenever a message is read. The app directory is the one value resolved up
 * front.
 */
using System;
using Plugin.CurrentActivity;
using Calvanix.LANNORIA.Mobile.Interfaces;

namespace Calvanix.LANNORIA.Mobile.Droid.Helpers
{
    /// <summary>
    /// Holds no state besides the directory path, and every message property is a one-line lookup
    /// of the same shape. Adding a message means adding a string resource and a matching property
    /// here.
    /// </summary>
    public class AndroidStringResources : IStringResources
    {
        /// <summary>
        /// Looked up again on every read, so the returned string can differ between reads if the
        /// current activity or its configuration changes in between.
        /// </summary>
        public string InternetConnectionRestoredMessage =>
            CrossCurrentActivity.Current.Activity.GetString(Resource.String.internet_connection_restored_message);

        public string NoInternetAccessWarning =>
            CrossCurrentActivity.Current.Activity.GetString(Resource.String.no_internet_connection);

        public string GeneralErrorWarning =>
            CrossCurrentActivity.Current.Activity.GetString(Resource.String.common_data_extraction_error);

        public string GeneralServerErrorWarning =>
            CrossCurrentActivity.Current.Activity.GetString(Resource.String.common_server_error);

        public string ErrorLoadingDataWarning =>
            CrossCurrentActivity.Current.Activity.GetString(Resource.String.common_downloading_error);

        public string ErrorSendingDataWarning =>
            CrossCurrentActivity.Current.Activity.GetString(Resource.String.error_with_sending_datat);

        public string ErrorSendingPasswordWarning =>
            CrossCurrentActivity.Current.Activity.GetString(Resource.String.error_sending_password);

        public string QuestionNotFoundWarning =>
            CrossCurrentActivity.Current.Activity.GetString(Resource.String.question_not_found);

        public string PlanNotFoundWarning =>
            CrossCurrentActivity.Current.Activity.GetString(Resource.String.plan_not_found);

        public string ServiceNotFoundWarning => 
            CrossCurrentActivity.Current.Activity.GetString(Resource.String.service_not_found);

        public string LandmarkNotFoundWarning =>
            CrossCurrentActivity.Current.Activity.GetString(Resource.String.landmark_not_found);

        public string EventNotFoundWarning =>
            CrossCurrentActivity.Current.Activity.GetString(Resource.String.event_not_found);

        public string ArticleNotFoundWarning =>
            CrossCurrentActivity.Current.Activity.GetString(Resource.String.dostoprimechatelnost_not_found);

        /// <summary>
        /// The validation messages below use the same per-read lookup as the warnings above.
        /// </summary>
        public string InvalidEmailValidationError =>
            CrossCurrentActivity.Current.Activity.GetString(Resource.String.invalid_email_validation_error);

        public string InvalidPhoneNumberValidationError =>
            CrossCurrentActivity.Current.Activity.GetString(Resource.String.invalid_phone_number_validation_error);

        public string InvalidPasswordValidationError =>
            CrossCurrentActivity.Current.Activity.GetString(Resource.String.invalid_password_validation_error);

        public string InvalidPasswordLengthValidationError =>
            CrossCurrentActivity.Current.Activity.GetString(Resource.String.invalid_password_length_validation_error);

        public string InvalidPasswordLengthMaxValidationError =>
            CrossCurrentActivity.Current.Activity.GetString(Resource.String.invalid_password_length_max_validation_error);

        public string InvalidPasswordOneLatinDigitValidationError =>
            CrossCurrentActivity.Current.Activity.GetString(Resource.String.invalid_password_one_latin_digit_validation_error);

        public string InvalidPasswordOnlyLatinDigitValidationError =>
            CrossCurrentActivity.Current.Activity.GetString(Resource.String.invalid_password_only_latin_digit_validation_error);

        public string RequiredFieldValidationError =>
            CrossCurrentActivity.Current.Activity.GetString(Resource.String.required_field_validation_error);

        /// <summary>
        /// Unlike the message properties, this path is resolved once, when the instance is
        /// constructed, from the Personal special folder, and every later read returns that same
        /// string.
        /// </summary>
        public string AppDirectory { get; } = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
    }
}
