/*
 * A validation rule that passes when IsPresent holds for the value; Message holds the text to show
 * on failure.
 */
using Calvanix.LANNORIA.Mobile.Extensions;

namespace Calvanix.LANNORIA.Mobile.Helpers.Validation
{
    public class HasValueValidationRule : IValidationRule
    {
        public string Message { get; set; }

        public bool IsTrueFor(string value)
        {
            return value.IsPresent();
        }
    }
}
