/*
 * ViewPager that sets its height to its tallest child instead of filling the parent. Each child is
 * measured with an unspecified height to learn its natural size, and the largest of these becomes
 * an exact height spec for the base measure.
 */
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;
using AndroidX.ViewPager.Widget;
using Calvanix.LANNORIA.Mobile.Droid.Extensions;

namespace Calvanix.LANNORIA.Mobile.Droid.Views
{
    internal class WrapContentViewPager : ViewPager
    {
        public WrapContentViewPager(Context context) : base(context)
        {
        }

        public WrapContentViewPager(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // With no children, Max would throw on an empty sequence, so the standard measure is
            // used instead.
            if (ChildCount == 0)
            {
                base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
                return;
            }
            
            var maxHeight = this.Children().Max(x =>
            {
                x.Measure(widthMeasureSpec, MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified));
                return x.MeasuredHeight;
            });
            
            base.OnMeasure(widthMeasureSpec, MeasureSpec.MakeMeasureSpec(maxHeight, MeasureSpecMode.Exactly));
        }
    }
}
