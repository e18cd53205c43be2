/*
 * City picker that gets the current selection, the city list and a callback through its
 * constructor. It shows the cities in a RecyclerView inside a NestedScrollView and scrolls once to
 * the selected city after the first layout that has children. A tap reports the matching city to
 * the callback and goes back. OnCreate also loads the link service so the Gismeteo link can be
 * opened when it is present.
 */
using System;
using System.Linq;
using System.Threading;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.View;
using AndroidX.RecyclerView.Widget;
using static Calvanix.LANNORIA.Mobile.Helpers.ServiceLocator;
using Calvanix.LANNORIA.Mobile.Models;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Interfaces;
using Calvanix.LANNORIA.Mobile.Droid.Adapters;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.Droid.Extensions;
using EventArgs = Calvanix.LANNORIA.Mobile.Droid.Helpers.EventArgs<long>;
using Object = Java.Lang.Object;
using Context = Android.Content.Context;

namespace Calvanix.LANNORIA.Mobile.Droid.Fragments
{
    public class LocationFragment : RoutableFragment
    {
        private readonly ILinkService _linkService = Instance.Get<ILinkService>();
        private Content<City> _selection;
        private System.Collections.Generic.List<Content<City>> _items;

        /// <summary>
        /// This is null when the parameterless constructor is used, which is why it is invoked with
        /// ?.
        /// </summary>
        private EventHandler<global::Calvanix.LANNORIA.Mobile.Droid.Helpers.EventArgs<Content<City>>> _itemSelectedEventHandler;

        /// <summary>
        /// Used by the system when it recreates the fragment; the list and callback are gone then,
        /// so the picker shows no cities.
        /// </summary>
        public LocationFragment() : this(null, new System.Collections.Generic.List<Content<City>>(), null)
        {
        }

        public LocationFragment(Content<City> selection, System.Collections.Generic.List<Content<City>> items, EventHandler<global::Calvanix.LANNORIA.Mobile.Droid.Helpers.EventArgs<Content<City>>> eventHandler)
        {
            _selection = selection;
            _items = items;
            _itemSelectedEventHandler = eventHandler;
        }

        public override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // CancellationToken.None means this load is not cancelled with the fragment. Because
            // OnCreate is async void, a Gismeteo tap may come before loading ends, which is why
            // Gismeteo_Click checks IsPresent.
            await _linkService.LoadSafelyAsync(CancellationToken.None);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_location, container, false);

            SetSupportActionBar(view, Resource.String.fragment_location_title);

            var scrollView = view.FindViewById<AndroidX.Core.Widget.NestedScrollView>(Resource.Id.scrollView);

            var recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerView);

            // Nested scrolling is off so the outer NestedScrollView does all the scrolling, and
            // the scroll-to-selection code below moves that view.
            ViewCompat.SetNestedScrollingEnabled(recyclerView, false);

            var adapter = new CitiesAdapter(Context, _items, _selection);

            adapter.ItemClick += Adapter_ItemClick;

            recyclerView.SetAdapter(
                    adapter,
                    decorationType: ItemDecorationType.Line,
                    orientation: LinearLayoutOrientation.Vertical);
            
            // GlobalLayout fires on every layout pass, and this flag limits the scroll to one
            // time. The first CompareExchange sees 0, stores 1 and proceeds, and every later call
            // sees 1 and returns.
            var scrolledToPosition = 0;
            recyclerView.ViewTreeObserver.GlobalLayout += (sender, e) =>
            {
                // Because || short-circuits, passes with no laid-out children return before
                // touching the flag, so the scroll waits for a pass that has children.
                if (recyclerView.GetLayoutManager().ChildCount == 0
                || Interlocked.CompareExchange(ref scrolledToPosition, 1, 0) == 1)
                    return;

                // Positions are shifted up by one so that FirstOrDefault's 0 for "no match"
                // becomes -1 after the final subtraction. A match at list index 2 yields 3 - 1 =
                // 2. No match, or a null selection, yields -1.
                var index = _items
                    .Select((value, index) => new { value, index = index + 1 })
                    .Where(pair => pair.value.Id == _selection?.Id)
                    .Select(pair => pair.index)
                    .FirstOrDefault() - 1;
                var itemView = recyclerView.GetLayoutManager().FindViewByPosition(index);
                // The scroll happens only if a view exists at that position. Top is measured
                // within the RecyclerView and is applied to the outer scroll view.
                if (itemView != null) scrollView.ScrollY = itemView.Top;
            };

            var gismeteoLink = view.FindViewById<View>(Resource.Id.gismeteo);
            gismeteoLink.Click += Gismeteo_Click;
            
            return view;
        }

        private void Adapter_ItemClick(object sender, EventArgs e)
        {
            // If no city has the clicked id, selectedItem is null and is still passed to the
            // callback.
            var selectedItem = _items.FirstOrDefault(x => x.Id == e.Value);

            _itemSelectedEventHandler?.Invoke(sender,
                new global::Calvanix.LANNORIA.Mobile.Droid.Helpers.EventArgs<Content<City>>
                {
                    Value = selectedItem
                });

            // The picker closes right after reporting the choice, whether or not a callback was
            // set.
            Activity.OnBackPressed();
        }

        private void Gismeteo_Click(object sender, System.EventArgs e)
        {
            var gismeteoLink = _linkService.Get(LinkType.Gismeteo);

            if (gismeteoLink.IsPresent())
                Open(gismeteoLink);
        }
    }
}
