using System.Text.RegularExpressions;

namespace Calvanix.LANNORIA.Mobile.Helpers.Validation
{
    public class PhoneNumberValidationRule : IValidationRule
    {
        public string Message { get; set; }

        /// <summary>
        /// Passes for a Russian number of 7 or 8 and ten digits, written with or without "+",
        /// spaces, brackets and dashes, e.g. "+7 (978) 123-45-67".
        /// </summary>
        public bool IsTrueFor(string value)
        {
            return value != null && Regex.IsMatch(Regex.Replace(value, @"[\s()\-]", ""), @"^\+?[78]\d{10}$");
        }
    }
}
