/*
 * FrameLayout that intercepts every touch event, so its children never receive touches and the
 * events go to this layout's own OnTouchEvent. The four constructors only pass their arguments to
 * the matching FrameLayout constructors, for creation in code and from XML.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Calvanix.LANNORIA.Mobile.Droid.Views
{
    public class TouchInterceptingFrameLayout : FrameLayout
    {
        public TouchInterceptingFrameLayout(Context context) : base(context)
        {
        }

        public TouchInterceptingFrameLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public TouchInterceptingFrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public TouchInterceptingFrameLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context,
            attrs, defStyleAttr, defStyleRes)
        {
        }

        public override bool OnInterceptTouchEvent(MotionEvent? ev)
        {
            return true;
        }
    }
}
