/*
 * Shows a list of articles in a RecyclerView inside a NestedScrollView under pull-to-refresh.
 * OnCreate loads the first page, and further pages load when the scroll view reaches the end of
 * the list. Changes to Items flow through SetArticles, which builds the adapter for the first list
 * and swaps the items on later ones. Refresh state drives the swipe spinner, and failures show a
 * retry view. Swipe and scroll handlers are attached in OnStart and detached in OnStop, and item
 * taps go to Adapter_ItemClick for derived classes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.OS;
using Android.Views;
using AndroidX.Core.View;
using AndroidX.Core.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using ReactiveUI;
using Calvanix.LANNORIA.Mobile.Droid.Adapters;
using Calvanix.LANNORIA.Mobile.Droid.Extensions;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.Droid.Views;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;
using Calvanix.LANNORIA.Mobile.ViewModels;

namespace Calvanix.LANNORIA.Mobile.Droid.Fragments
{
    public class ArticlesFragment<TViewModel> : RoutableFragment<TViewModel> 
        where TViewModel : ItemListViewModel<Article>, new()
    {
        protected int _fragmentTitleResourceId;
        private bool _compactModeEnabled;
        private ArticlesAdapter _adapter;
        private RecoverableExceptionView _exceptionMessageView;
        private SwipeRefreshLayout _swipeRefreshLayout;
        private NestedScrollView _scrollView;
        private RecyclerView _recyclerView;

        public ArticlesFragment(int fragmentTitleResourceId, bool compactModeEnabled)
        {
            _fragmentTitleResourceId = fragmentTitleResourceId;
            _compactModeEnabled = compactModeEnabled;
        }

        public override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            await ViewModel.RefreshAsync(CancellationToken);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_articles, container, false);
            SetSupportActionBar(view, _fragmentTitleResourceId);

            _exceptionMessageView = view
                .FindViewById<RecoverableExceptionView>(Resource.Id.articles_exception_message_view)
                .WithAsyncRetryAction(RefreshAsync);

            _swipeRefreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.articles_scroll_view);
            _scrollView = _swipeRefreshLayout.FindViewById<NestedScrollView>(Resource.Id.articles_scroll_view_container);
            _recyclerView = _scrollView.FindViewById<RecyclerView>(Resource.Id.articles_recycler_view);
            // With nested scrolling off, the recycler view scrolls as part of the outer
            // NestedScrollView, whose scroll events drive the paging below.
            ViewCompat.SetNestedScrollingEnabled(_recyclerView, false);

            Subscriptions = new List<IDisposable>
            {
                ViewModel.SubscribeOnRefresh(_swipeRefreshLayout),
                ViewModel.SubscribeOnExceptionThrown(
                    _exceptionMessageView,
                    () => _recyclerView.GetAdapter() == null ? ViewStates.Gone : ViewStates.Visible),
                ViewModel
                    .WhenAnyValue(vm => vm.Items)
                    .Subscribe(articles => SetArticles(articles)),
            };

            return view;
        }

        public override void OnStart()
        {
            base.OnStart();

            // Handlers are attached here and removed in OnStop, so each start adds exactly one of
            // each; without the removal a restart would add a second handler and one swipe would
            // start two refreshes.
            _swipeRefreshLayout.Refresh += SwipeRefreshLayout_Refresh;
            _scrollView.ScrollChange += ScrollView_ScrollChange;
        }

        public override void OnPause()
        {
            base.OnPause();

            // Stops the refresh spinner and clears its cached drawing and running animation when
            // the fragment pauses.
            _swipeRefreshLayout.Refreshing = false;
            _swipeRefreshLayout.DestroyDrawingCache();
            _swipeRefreshLayout.ClearAnimation();
        }

        public override void OnStop()
        {
            base.OnStop();

            _swipeRefreshLayout.Refresh -= SwipeRefreshLayout_Refresh;
            _scrollView.ScrollChange -= ScrollView_ScrollChange;
        }

        private void SetArticles(List<Content<Article>> articles)
        {
            // A null list hides the whole scroll area; the exception view is left as it is.
            if (articles == null)
            {
                _scrollView.Visibility = ViewStates.Gone;
                return;
            }

            _exceptionMessageView.Visibility = ViewStates.Gone;
            _scrollView.Visibility = ViewStates.Visible;

            // The adapter and its click handler are set up once, on the first non-null list; later
            // lists reuse the same adapter.
            if (_adapter == null)
            {
                _adapter = new ArticlesAdapter(Context, articles, _compactModeEnabled);
                _adapter.ItemClick += Adapter_ItemClick;
                _recyclerView.SetAdapter(_adapter, ItemDecorationType.Line);
            }
            else
            {
                var previousCount = _adapter.ItemCount;
                var count = _adapter.ItemCount;
                _adapter.Items = articles;
                if (previousCount < count)
                {
                    _adapter.NotifyItemRangeInserted(previousCount, count - previousCount);
                }
                else
                {
                    _adapter.NotifyDataSetChanged();
                }
            }
        }

        private async void SwipeRefreshLayout_Refresh(object sender, System.EventArgs e)
        {
            await RefreshAsync();
        }

        private async void ScrollView_ScrollChange(object sender, NestedScrollView.ScrollChangeEventArgs e)
        {
            // Paging fires when the recycler view's bottom equals the visible height plus the
            // scroll offset, meaning the scroll view is at its very end. For example, bottom 2400,
            // height 1600 and ScrollY 800 give 0 and load more, while ScrollY 799 does not.
            if (_recyclerView.Bottom - (_scrollView.Height + e.ScrollY) == 0)
            {
                await ViewModel.LoadMoreAsync(CancellationToken);
            }
        }

        /// <summary>
        /// Empty here; derived fragments override it to react to a tapped item, whose long value
        /// arrives in the event args.
        /// </summary>
        protected virtual void Adapter_ItemClick(object sender, EventArgs<long> e)
        {
            
        }

        private async Task RefreshAsync()
        {
            // Shared by swipe-to-refresh and the retry action; the old error message is hidden
            // before the new request starts.
            _exceptionMessageView.Visibility = ViewStates.Gone;
            await ViewModel.RefreshAsync(CancellationToken);
        }
    }
}
