/*
 * A validation rule that hands the check to a caller-supplied predicate. The predicate receives
 * the value unchanged, including null when the Validator has no value selector.
 */
using System;

namespace Calvanix.LANNORIA.Mobile.Helpers.Validation
{
    public class PredicateValidationRule : IValidationRule
    {
        private readonly Predicate<string> _predicate;

        public string Message { get; set; }

        public PredicateValidationRule(Predicate<string> predicate)
        {
            _predicate = predicate;
        }

        public bool IsTrueFor(string value)
        {
            return _predicate(value);
        }
    }
}
