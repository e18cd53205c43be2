/*
 * Pages a ViewPager from a fixed array of Tab definitions. Each page is built with its tab's
 * CreateView and then added to the pager by the adapter.
 */
using Android.Content;
using Android.Runtime;
using Android.Views;
using AndroidX.ViewPager.Widget;
using Java.Lang;
using View = Android.Views.View;

namespace Calvanix.LANNORIA.Mobile.Droid.Adapters
{
    public class TabsAdapter : PagerAdapter
    {
        public Context Context { get; }
        public Tab[] Tabs { get; }

        public override int Count => Tabs.Length;

        public TabsAdapter(Context context, params Tab[] tabs)
        {
            Context = context;
            Tabs = tabs;
        }

        public override Object InstantiateItem(ViewGroup container, int position)
        {
            var inflater = LayoutInflater.From(Context);
            // CreateView must return a view with no parent, because the pager adds it in the next
            // step.
            var view = Tabs[position].CreateView(inflater, container);

            var viewPager = container.JavaCast<ViewPager>();
            viewPager.AddView(view);
            
            return view;
        }

        public override void DestroyItem(ViewGroup container, int position, Object view)
        {
            var viewPager = container.JavaCast<ViewPager>();
            viewPager.RemoveView(view as View);
        }

        /// <summary>
        /// Title holds a string resource id, which is resolved here and wrapped as a Java String.
        /// </summary>
        public override ICharSequence GetPageTitleFormatted(int position) => 
            new String(Context.GetString(Tabs[position].Title));

        /// <summary>
        /// An identity match works because InstantiateItem returns the page view as its key.
        /// </summary>
        public override bool IsViewFromObject(View view, Object @object) => 
            view == @object;
    }
}
