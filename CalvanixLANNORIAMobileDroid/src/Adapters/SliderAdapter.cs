/*
 * Supplies a ViewPager with one cropped image page per banner. Each page is an
 * AspectRatioImageView created in InstantiateItem, added to the pager and returned as its own key.
 * Because of that, IsViewFromObject can match pages by identity and DestroyItem removes that same
 * view. A banner with a present LinkUrl opens it through the Router taken from the hosting
 * activity; pages without one get no click handler.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.ViewPager.Widget;
using Java.Lang;
using FragmentTransaction = AndroidX.Fragment.App.FragmentTransaction;
using Random = System.Random;
using View = Android.Views.View;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;
using Calvanix.LANNORIA.Mobile.Droid.Fragments;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.Droid.Views;
using Calvanix.LANNORIA.Mobile.Droid.Extensions;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;
using Object = Java.Lang.Object;

namespace Calvanix.LANNORIA.Mobile.Droid.Adapters
{
    public class SliderAdapter : PagerAdapter
    {
        public Context Context { get; }
        public Router Router { get; }
        public List<Content<Banner>> Items { get; set; }
        /// <summary>
        /// Read each time a page is instantiated, so setting it affects only pages created
        /// afterwards.
        /// </summary>
        public AspectRatioProperties AspectRatioProperties { get; set; }

        public override int Count => Items.Count;

        public SliderAdapter(Context context, List<Content<Banner>> items)
        {
            Context = context;
            // Null when the context is not an IRoutableActivity; banner taps then do nothing
            // because of Router?.Open.
            Router = (Context as IRoutableActivity)?.Router;
            Items = items;
        }

        public override Object InstantiateItem(ViewGroup container, int position)
        {
            var item = Items[position];

            var imageView = new AspectRatioImageView(Context, AspectRatioProperties)
            {
                ScaleType = ImageView.ScaleType.CenterCrop,
                BackgroundResource = Resource.Color.overLayPrimaryColor,
                Source = item.ImageUrl,
            };
            if (item.Metadata.LinkUrl.IsPresent())
            {
                imageView.Click += (sender, e) => ClickEventHandler.Run(() =>
                    Router?.Open(item.Metadata.LinkUrl));
            }

            // JavaCast exposes the container as a ViewPager so the adapter can add the page to it.
            var viewPager = container.JavaCast<ViewPager>();
            viewPager.AddView(imageView);
            return imageView;
        }

        public override void DestroyItem(ViewGroup container, int position, Object view)
        {
            var viewPager = container.JavaCast<ViewPager>();
            viewPager.RemoveView(view as View);
        }

        public override bool IsViewFromObject(View view, Object objectValue) => view == objectValue;
    }
}
