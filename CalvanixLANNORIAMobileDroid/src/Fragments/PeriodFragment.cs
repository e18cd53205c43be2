/*
 * Shows a list of dates as selectable periods, with the given selection highlighted, and scrolls
 * it so the selected month is in view. Picking a row reports a date from the same year and month
 * back through the supplied handler and leaves the screen. The list, selection and handler come
 * only through the constructor. OnCreate also starts loading links through ILinkService without a
 * cancellation token.
 */
using System;
using System.Linq;
using System.Threading;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using AndroidX.RecyclerView.Widget;
using Android.Views;
using Android.Widget;
using Calvanix.LANNORIA.Mobile.Helpers;
using Calvanix.LANNORIA.Mobile.Droid.Adapters;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.Models;
using System.Collections.Generic;
using AndroidX.Core.View;
using AndroidX.Core.Widget;
using Calvanix.LANNORIA.Mobile.Droid.Extensions;
using Calvanix.LANNORIA.Mobile.Interfaces;
using LinearLayout = Android.Widget.LinearLayout;
using Task = System.Threading.Tasks.Task;

namespace Calvanix.LANNORIA.Mobile.Droid.Fragments
{
    public class PeriodFragment : RoutableFragment
    {
        private DateTime _selection;
        private List<DateTime> _items;
        private EventHandler<EventArgs<DateTime>> _itemSelectedEventHandler;

        private readonly ILinkService _linkService = ServiceLocator.Instance.Get<ILinkService>();

        /// <summary>
        /// Used by the system when it recreates the fragment; the list and callback are gone then,
        /// so the picker shows no periods.
        /// </summary>
        public PeriodFragment() : this(default, new List<DateTime>(), null)
        {
        }

        public PeriodFragment(DateTime selection, List<DateTime> items, EventHandler<EventArgs<DateTime>> eventHandler)
        {
            _selection = selection;
            _items = items;
            _itemSelectedEventHandler = eventHandler;
        }

        public override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            await _linkService.LoadSafelyAsync(default(System.Threading.CancellationToken));
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_period, container, false);

            SetSupportActionBar(view, Resource.String.period_fragment_title);

            var scrollView = view.FindViewById<NestedScrollView>(Resource.Id.scrollView);
            var recyclerView = view.FindViewById<RecyclerView>(Resource.Id.periodView);

            // Nested scrolling is off so the outer NestedScrollView does all the scrolling; that
            // is why the code below sets scrollView.ScrollY rather than scrolling the
            // RecyclerView.
            ViewCompat.SetNestedScrollingEnabled(recyclerView, false);
            var adapter = new PeriodsAdapter(Context, _items, _selection);
            adapter.ItemClick += Adapter_ItemClick;
            recyclerView.SetAdapter(adapter, ItemDecorationType.Line, LinearLayoutOrientation.Vertical);

            // Local flag captured by the layout listener: 0 until the first scroll, then 1.
            var scrolledToPosition = 0;

            recyclerView.ViewTreeObserver.GlobalLayout += (sender, e) =>
            {
                // Layout passes before rows exist are ignored. The compare-and-set then lets
                // exactly one later pass do the scroll, so user scrolling isn't overridden on each
                // relayout.
                if (recyclerView.GetLayoutManager().ChildCount == 0) return;
                if (Interlocked.CompareExchange(ref scrolledToPosition, 1, 0) == 1) return;

                // Indices are made 1-based so LastOrDefault's 0 means no match; subtracting 1
                // gives the 0-based position. Example: items Jan, Feb, Feb, Mar with a February
                // selection match 2 and 3, so the position is 2; with no match it is -1.
                var lastPosition = _items
                                       .Select((value, index) => new {value, index = ++index})
                                       .Where(pair => pair.value.Year == _selection.Year &&
                                                      pair.value.Month == _selection.Month)
                                       .Select(pair => pair.index)
                                       .LastOrDefault()
                                   - 1;

                var viewAt = recyclerView.GetLayoutManager().FindViewByPosition(lastPosition);

                // The scroll happens only when a view was found at that position.
                if (viewAt != null) scrollView.ScrollY = viewAt.Top;
            };

            return view;
        }

        private void Adapter_ItemClick(object sender, EventArgs<DateTime> e)
        {
            // The month's last entry in the list is reported, not the clicked value itself; if
            // none matches, the default DateTime is passed.
            DateTime lastOrDefault = _items.LastOrDefault(x => x.Year == e.Value.Year && x.Month == e.Value.Month);

            _itemSelectedEventHandler?.Invoke(sender, new EventArgs<DateTime> { Value = lastOrDefault });

            // The picker closes itself after reporting, going back to the previous screen.
            Activity.OnBackPressed();
        }
    }
}
