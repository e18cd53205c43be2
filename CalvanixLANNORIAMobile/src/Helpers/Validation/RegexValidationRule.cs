/*
 * A validation rule that passes when the value matches a regular expression.
 */
using System;
using System.Text.RegularExpressions;

namespace Calvanix.LANNORIA.Mobile.Helpers.Validation
{
    public class RegexValidationRule : IValidationRule
    {
        private readonly Lazy<Regex> _regex;

        public string Message { get; set; }

        public RegexValidationRule(string pattern)
        {
            // The Regex is built on first use, so an invalid pattern throws from IsTrueFor rather
            // than from the constructor.
            _regex = new Lazy<Regex>(() => new Regex(pattern));
        }

        public RegexValidationRule(string pattern, RegexOptions options)
        {
            _regex = new Lazy<Regex>(() => new Regex(pattern, options));
        }

        public bool IsTrueFor(string value)
        {
            // IsMatch throws ArgumentNullException for a null value. A match anywhere in the value
            // passes unless the pattern is anchored.
            return _regex.Value.IsMatch(value);
        }
    }
}
