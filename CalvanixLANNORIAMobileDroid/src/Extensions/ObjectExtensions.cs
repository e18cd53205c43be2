/*
 * Russian plural selection for Android string resources, in two ways. The first picks an entry
 * from a string array by case and unit, indexing it with the category that BalkanPluralRules
 * computes from the number. The second switches the shared Resources configuration to a given
 * language and then defers to Android's own quantity-string lookup. If that switch throws, it
 * falls back to a plain default string.
 */
using System;
using System.Linq;
using Android.Content.Res;
using Calvanix.LANNORIA.Mobile.Extensions;

namespace Calvanix.LANNORIA.Mobile.Droid.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Returns null when the unit and case pair has no array, or when the array is shorter than
        /// the computed index. The entry used is the array item whose position equals the integer
        /// value of the StringQuantity category, so the array order must follow that enum's order.
        /// </summary>
        public static string GetRussianQuantityString(this Resources @this, QuantityStringUnit unit, QuantityStringCase @case, int quantity)
        {
            var resourceId = GetStringArrayResourceId(unit, @case);

            if (resourceId == 0)
                return null;

            var quantityStrings = @this.GetStringArray(resourceId);
            var quantityStringIndex = (int)BalkanPluralRules.GetQuantity(quantity);

            if (quantityStringIndex >= quantityStrings.Length)
                return null;

            return quantityStrings[quantityStringIndex];
        }

        /// <summary>
        /// Shorthand that always passes "RU" as the language to GetQuantityString.
        /// </summary>
        public static string GetRussianQuantityString(this Resources @this, int quantityStringResourceId, int defaultStringResourceId, int quantity, params Java.Lang.Object[] agruments)
        {
            return @this.GetQuantityString("RU", quantityStringResourceId, defaultStringResourceId, quantity, agruments);
        }

        public static string GetQuantityString(this Resources @this, string language, int quantityStringResourceId, int defaultStringResourceId, int quantity, params Java.Lang.Object[] agruments)
        {
            // The language test ignores case. When the language differs, the Locale assigned below
            // stays on this Resources configuration after the call returns.
            if (!string.Equals(@this.Configuration.Locale?.Language, language, StringComparison.InvariantCultureIgnoreCase))
            {
                try
                {
                    // Takes the first available locale whose Language equals the argument exactly
                    // (case-sensitive), otherwise builds a new Locale from the argument.
                    @this.Configuration.Locale = Java.Util.Locale.GetAvailableLocales().FirstOrDefault(x => x.Language == language) ?? new Java.Util.Locale(language);
                    @this.UpdateConfiguration(@this.Configuration, @this.DisplayMetrics);
                }
                catch
                {
                    // Any failure while changing the locale ends the call with the default
                    // resource, formatted with the arguments when there are any.
                    return agruments.AreMissing()
                        ? @this.GetString(defaultStringResourceId)
                        : @this.GetString(defaultStringResourceId, agruments);
                }
            }

            // Android chooses the plural form from Math.Abs(quantity). With no arguments, the
            // signed quantity itself is the single format argument: for -3, the form is chosen for
            // 3 but "-3" is formatted.
            return agruments.AreMissing()
                ? @this.GetQuantityString(quantityStringResourceId, Math.Abs(quantity), new Java.Lang.Object[] { quantity })
                : @this.GetQuantityString(quantityStringResourceId, Math.Abs(quantity), agruments);
        }

        /// <summary>
        /// Covers only minutes and seconds in nominative, genitive and accusative. Any other
        /// combination breaks out and yields 0, which callers treat as "no array".
        /// </summary>
        static int GetStringArrayResourceId(QuantityStringUnit unit, QuantityStringCase @case)
        {
            switch (unit)
            {
                case QuantityStringUnit.Minutes:
                    switch (@case)
                    {
                        case QuantityStringCase.Nominative:
                            return Resource.Array.minutes_rus_plurals_nominative;
                        case QuantityStringCase.Genitive:
                            return Resource.Array.minutes_rus_plurals_genitive;
                        case QuantityStringCase.Accusative:
                            return Resource.Array.minutes_rus_plurals_accusative;
                    }
                    break;
                case QuantityStringUnit.Seconds:
                    switch (@case)
                    {
                        case QuantityStringCase.Nominative:
                            return Resource.Array.seconds_rus_plurals_nominative;
                        case QuantityStringCase.Genitive:
                            return Resource.Array.seconds_rus_plurals_genitive;
                        case QuantityStringCase.Accusative:
                            return Resource.Array.seconds_rus_plurals_accusative;
                    }
                    break;
            }

            return 0;
        }
    }

    public static class BalkanPluralRules
    {
        /// <summary>
        /// Worked values: 21 gives One (last digit 1, last two 21). 23 gives Few. 12 skips Few
        /// because 12 lies in 12..14, then gives Many. 11 gives Many. Every non-negative value
        /// lands in One, Few or Many. A negative value such as -1 has negative remainders in C#, so
        /// it matches none of them and returns Other.
        /// </summary>
        public static StringQuantity GetQuantity(int value)
        {
            var lastTwoDigits = value % 100;
            var lastDigit = value % 10;

            if (lastDigit == 1 && lastTwoDigits != 11)
                return StringQuantity.One;

            if (lastDigit >= 2 && lastDigit <= 4)
            {
                if (lastTwoDigits < 12 || lastTwoDigits > 14)
                    return StringQuantity.Few;
            }

            // && binds tighter than ||, so this reads as three alternatives: last digit 0, last
            // digit 5..9, or last two digits 11..14.
            if (lastDigit == 0 || lastDigit >= 5 && lastDigit <= 9 || lastTwoDigits >= 11 && lastTwoDigits <= 14)
                return StringQuantity.Many;

            return StringQuantity.Other;
        }
    }
}
