/*
 * Formats doubles for display, adding a sign and a degree mark for temperatures.
 */
using System;

using Calvanix.LANNORIA.Mobile.Models;

namespace Calvanix.LANNORIA.Mobile.Extensions
{
    public static class DoubleExtensions
    {
        public static string ToString(this double value, DoubleFormat format)
        {
            switch (format)
            {
                case DoubleFormat.Temperature:
                    // Convert.ToInt32 rounds half to even, so 2.5 gives "+2°", -3.4 gives "-3°"
                    // and 0 gives "0°" with no sign. Values beyond the int range throw
                    // OverflowException.
                    int t = Convert.ToInt32(value);
                    string sign = t > 0 ? "+" : "";
                    return $"{sign}{t}°";

                default:
                    return value.ToString();
            }
        }
    }
}
