using System.Linq;

namespace Calvanix.LANNORIA.Mobile.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// True for null, empty and white-space strings.
        /// </summary>
        public static bool IsMissing(this string value) => string.IsNullOrWhiteSpace(value);

        public static bool IsPresent(this string value) => !IsMissing(value);

        public static string CapitalizeFirstLetter(this string value) =>
            value.IsMissing() ? value : char.ToUpper(value[0]) + value.Substring(1);

        /// <summary>
        /// Phone formats take the ten digits of a number with or without its leading 7 or 8, e.g.
        /// "9781234567" is "+7 (978) 123-45-67" as TelephoneNumber; other values stay as they are.
        /// </summary>
        public static string ToString(this string value, StringFormat format)
        {
            if (format == StringFormat.MultilinePersonalName)
            {
                // The surname goes on its own line: "Иванов Иван Иванович" gives "Иванов\nИван Иванович".
                var index = value?.IndexOf(' ') ?? -1;
                return index < 0 ? value : value.Substring(0, index) + "\n" + value.Substring(index + 1).Trim();
            }

            var digits = new string((value ?? "").Where(char.IsDigit).ToArray());
            if (digits.Length == 11 && (digits[0] == '7' || digits[0] == '8'))
            {
                digits = digits.Substring(1);
            }
            if (digits.Length != 10)
            {
                return value;
            }

            string code = digits.Substring(0, 3), part1 = digits.Substring(3, 3), part2 = digits.Substring(6, 2), part3 = digits.Substring(8, 2);
            switch (format)
            {
                case StringFormat.TelephoneNumber:
                    return $"+7 ({code}) {part1}-{part2}-{part3}";

                case StringFormat.PhoneNumberInternational:
                    return $"+7 {code} {part1}-{part2}-{part3}";

                case StringFormat.PhoneWithoutWhiteSpaces:
                    return $"+7({code}){part1}-{part2}-{part3}";

                case StringFormat.PlusPhone:
                    return "+7" + digits;
            }

            return value;
        }
    }
}
