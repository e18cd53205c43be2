/*
 * Enums for quantity strings: time units, grammatical cases, and plural categories whose names
 * match Android's plural quantities.
 */
using Android.Content;
using Android.Content.Res;
using Calvanix.LANNORIA.Mobile.Extensions;

namespace Calvanix.LANNORIA.Mobile.Droid.Extensions
{
    public enum QuantityStringUnit
    {
        Minutes,
        Seconds
    }

    public enum QuantityStringCase
    {
        Nominative,
        Genitive,
        Accusative
    }

    public enum StringQuantity
    {
        Zero, One, Two, Few, Many, Other
    }
}
