/*
 * Shows a paged list of landmarks inside a NestedScrollView with pull-to-refresh, error retry and
 * load-more on reaching the bottom. The first refresh starts in OnCreate. Each non-null Items
 * value either creates the adapter (first time) or replaces the items of the existing one. A
 * scroll listener attached between OnStart and OnStop asks the view-model for the next page when
 * the scroll reaches the very end. Tapping an item opens a detail fragment for that landmark's id.
 */
using Android.OS;
using Android.Views;
using AndroidX.Core.View;
using AndroidX.Core.Widget;
using AndroidX.RecyclerView.Widget;
using ReactiveUI;
using System;
using System.Collections.Generic;
using Calvanix.LANNORIA.Mobile.Droid.Adapters;
using Calvanix.LANNORIA.Mobile.Droid.Extensions;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.ViewModels;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;
using Calvanix.LANNORIA.Mobile.Droid.Views;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;

namespace Calvanix.LANNORIA.Mobile.Droid.Fragments
{
    public class LandmarksFragment : RoutableFragment<LandmarkListViewModel>
    {
        private NestedScrollView _scrollView;
        private RecyclerView _recyclerView;
        /// <summary>
        /// Stays null until the first non-null Items value, and its null state also tells the error
        /// view whether any list has been shown yet.
        /// </summary>
        private LandmarksAdapter _adapter;

        public override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            await ViewModel.RefreshAsync(CancellationToken);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var rootView = inflater.Inflate(Resource.Layout.LandmarksFragment, container, attachToRoot: false);
            SetSupportActionBar(rootView);

            var swipeRefreshLayout = rootView.FindViewById(Resource.Id.swipe_refresh);
            var exceptionMessageView = rootView.FindViewById<RecoverableExceptionView>(Resource.Id.exception_message)
                .WithAsyncRetryAction(async () => await ViewModel.RefreshAsync(CancellationToken));

            _scrollView = rootView.FindViewById<NestedScrollView>(Resource.Id.scroll);
            _recyclerView = _scrollView.FindViewById<RecyclerView>(Resource.Id.recyclerView);
            // Nested scrolling is turned off so scrolling is handled by the outer
            // NestedScrollView, whose ScrollChange drives load-more.
            ViewCompat.SetNestedScrollingEnabled(_recyclerView, false);

            var subscriptions = new List<IDisposable>();

            subscriptions.Add(ViewModel.WhenAnyValue(x => x.Items)
                .Subscribe(landmarks =>
                {
                    // Null means no data yet, so the current view is left as it is.
                    if (landmarks == null)
                        return;

                    // Any arriving data hides a previously shown error message.
                    exceptionMessageView.Visibility = ViewStates.Gone;

                    if (_adapter == null)
                    {
                        _adapter = new LandmarksAdapter(Context, landmarks);
                        // Subscribed only on the creation branch, so the click handler is attached
                        // once per adapter.
                        _adapter.ItemClick += Adapter_ItemClick;

                        _recyclerView.SetAdapter(_adapter, ItemDecorationType.Line);
                    }
                    else
                    {
                        var oldCount = _adapter.ItemCount;
                        var newCount = _adapter.ItemCount;

                        _adapter.Items = landmarks;

                        if (oldCount < newCount)
                            _adapter.NotifyItemRangeInserted(oldCount, newCount - oldCount);
                        else
                            _adapter.NotifyDataSetChanged();
                    }
                }));

            subscriptions.Add(ViewModel.SubscribeOnRefresh(swipeRefreshLayout));
            subscriptions.Add(ViewModel.SubscribeOnExceptionThrown(exceptionMessageView,
                () => _adapter == null ? ViewStates.Gone : ViewStates.Visible));

            Subscriptions = subscriptions;

            return rootView;
        }

        public override void OnStart()
        {
            base.OnStart();

            _scrollView.ScrollChange += ScrollView_ScrollChange;
        }

        public override void OnStop()
        {
            base.OnStop();

            _scrollView.ScrollChange -= ScrollView_ScrollChange;
        }

        /// <summary>
        /// async void handler, so LoadMoreAsync is started from the scroll event without blocking
        /// it.
        /// </summary>
        private async void ScrollView_ScrollChange(object sender, NestedScrollView.ScrollChangeEventArgs e)
        {
            // Fires only when the viewport's bottom edge exactly meets the list's bottom; for
            // example Bottom 2000, Height 800 and ScrollY 1200 give 0 and load more, while ScrollY
            // 1199 gives 1 and does nothing.
            if (_recyclerView.Bottom - (_scrollView.Height + e.ScrollY) == 0)
                await ViewModel.LoadMoreAsync(CancellationToken);
        }

        private void Adapter_ItemClick(object sender, EventArgs<long> e)
        {
            // The detail fragment gets the landmark id as a long named "id", and a new
            // LandmarkViewModel that wraps this list view-model as its InnerViewModel.
            Router.Add(new LandmarkFragment
            {
                Arguments = new BundleBuilder()
                   .PutLong("id", e.Value),
                ViewModel = new LandmarkViewModel { InnerViewModel = ViewModel }
            });
        }
    }
}
