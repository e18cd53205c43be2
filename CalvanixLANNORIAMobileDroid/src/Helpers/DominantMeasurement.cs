/*
 * Two-value choice of width or height as the dominant measurement.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Calvanix.LANNORIA.Mobile.Droid.Helpers
{
    public enum DominantMeasurement
    {
        Width,
        Height,
    }
}
