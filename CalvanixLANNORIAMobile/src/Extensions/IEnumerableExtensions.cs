/*
 * Emptiness checks for sequences that also accept null.
 */
using System.Collections.Generic;
using System.Linq;

namespace Calvanix.LANNORIA.Mobile.Extensions
{
    public static class IEnumerableExtensions
    {
        public static bool AreMissing<T>(this IEnumerable<T> value)
        {
            return !ArePresent(value);
        }

        /// <summary>
        /// Null counts as missing. Any() starts enumerating the sequence, which matters for lazy or
        /// one-shot sources.
        /// </summary>
        public static bool ArePresent<T>(this IEnumerable<T> value)
        {
            if (value == null)
            {
                return false;
            }

            return value.Any();
        }
    }
}
