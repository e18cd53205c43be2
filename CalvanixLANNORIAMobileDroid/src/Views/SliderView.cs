using System.Collections.Generic;
using Android.Content;
using Android.Util;
using Android.Widget;
using AndroidX.ViewPager.Widget;
using Calvanix.LANNORIA.Mobile.Droid.Adapters;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;

namespace Calvanix.LANNORIA.Mobile.Droid.Views
{
    /// <summary>
    /// Banner carousel: one page per banner in a pager as tall as the banner images.
    /// </summary>
    public class SliderView : FrameLayout
    {
        public ViewPager ViewPager { get; }

        public SliderView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            ViewPager = new WrapContentViewPager(context);
            AddView(ViewPager);
        }

        /// <summary>
        /// Replaces the pages; banner taps route through the view's Context, which must be the
        /// IRoutableActivity for links to open.
        /// </summary>
        public void SetItems(List<Content<Banner>> items)
        {
            ViewPager.Adapter = new SliderAdapter(Context, items);
        }
    }
}
