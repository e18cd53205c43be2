/*
 * A pager tab: a title string resource id and a page-view factory.
 */
using System;
using Android.Views;

namespace Calvanix.LANNORIA.Mobile.Droid.Adapters
{
    public class Tab
    {
        public int Title { get; set; }
        public Func<LayoutInflater, ViewGroup, View> CreateView;
    }
}
