/*
 * Computes a width and height for a view from its already measured size, keeping one side and
 * deriving the other from a width-to-height ratio.
 */
using Android.Views;

namespace Calvanix.LANNORIA.Mobile.Droid.Helpers
{
    public class AspectRatioProperties
    {
        /// <summary>
        /// Used by the parameterless constructor; a ratio of 1.78 means the width divided by the
        /// height.
        /// </summary>
        public static float DefaultAspectRatio { get; } = 1.78f;
        public static DominantMeasurement DefaultDominantMeasurement { get; } = DominantMeasurement.Width;

        public float AspectRatio { get; }
        public DominantMeasurement DominantMeasurement { get; }

        public AspectRatioProperties()
        {
            AspectRatio = DefaultAspectRatio;
            DominantMeasurement = DefaultDominantMeasurement;
        }

        public AspectRatioProperties(float aspectRatio, DominantMeasurement dominantMeasurement)
        {
            AspectRatio = aspectRatio;
            DominantMeasurement = dominantMeasurement;
        }

        /// <summary>
        /// Reads MeasuredWidth or MeasuredHeight, so it only gives useful numbers after the view
        /// has been measured.
        /// </summary>
        public (int width, int height) CalculateFor(View view)
        {
            if (DominantMeasurement == DominantMeasurement.Width)
            {
                var viewWidth = view.MeasuredWidth;

                // The derived height is truncated, e.g. a measured width of 1080 gives (int)(1080
                // / 1.78) = 606.
                return (viewWidth, (int)(viewWidth / AspectRatio));
            }
            else
            {
                var viewHeight = view.MeasuredHeight;

                // The width is the height times the ratio, e.g. a height of 606 gives a width of
                // (int)(606 * 1.78) = 1078.
                return ((int)(viewHeight * AspectRatio), viewHeight);
            }
        }
    }
}
