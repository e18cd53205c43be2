/*
 * Shows guest services grouped by category, and on a category tap opens a preview list for that
 * category. Loading starts in OnCreate, before the view exists. The WhenAnyValue subscription in
 * OnCreateView then pushes the current and later AllServicesByCategory values into the list view.
 * Pull-to-refresh state and load errors are wired to the swipe layout and a retryable message
 * view, whose retry calls the same RefreshAsync.
 */
using Android.OS;
using Android.Views;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Calvanix.LANNORIA.Mobile.Droid.Extensions;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.Droid.Views;
using Calvanix.LANNORIA.Mobile.ViewModels;

namespace Calvanix.LANNORIA.Mobile.Droid.Fragments
{
    public class GuestServiceCategoryListFragment : RoutableFragment<GuestServiceListViewModel>
    {
        /// <summary>
        /// async void lifecycle override: the refresh is started without blocking fragment
        /// creation, and its result arrives through the property subscription.
        /// </summary>
        public override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            await RefreshAsync();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var rootView = inflater.Inflate(Resource.Layout.GuestServiceCategoryListFragment, container, attachToRoot: false);
            SetSupportActionBar(rootView);

            var swipeRefreshLayout = rootView.FindViewById(Resource.Id.swipe_refresh);
            var messageView = rootView.FindViewById<RecoverableExceptionView>(Resource.Id.exception_message)
                .WithAsyncRetryAction(RefreshAsync);

            var serviceCategoryListView = rootView.FindViewById<ServiceCategoryListView>(Resource.Id.view_list);

            var subscriptions = new List<IDisposable>();


            subscriptions.Add(ViewModel.WhenAnyValue(x => x.AllServicesByCategory)
                .Subscribe(servicesByCategory =>
                {
                    // Set is handed a new grouping on every emission, after which the adapter's
                    // click event is subscribed.
                    serviceCategoryListView.Set(servicesByCategory);

                    if (serviceCategoryListView.Adapter is { } adapter)
                        adapter.ItemClick += Adapter_ItemClick;
                }));

            subscriptions.Add(ViewModel.SubscribeOnRefresh(swipeRefreshLayout));
            // The second argument is a function that reads the list view's visibility at the
            // moment it is called.
            subscriptions.Add(ViewModel.SubscribeOnExceptionThrown(messageView,
                () => serviceCategoryListView.Visibility));

            Subscriptions = subscriptions;

            return rootView;
        }

        /// <summary>
        /// Shared by OnCreate and the error view's retry, so both go through the fragment's
        /// CancellationToken.
        /// </summary>
        private async Task RefreshAsync()
        {
            await ViewModel.RefreshAsync(CancellationToken);
        }

        private void Adapter_ItemClick(object sender, EventArgs<string> e)
        {
            // The same view-model instance is handed to the preview fragment, and only the
            // category id travels in the arguments bundle.
            Router.Add(new GuestServicePreviewListFragment
            {
                Arguments = new BundleBuilder()
                    .PutString("categoryId", e.Value),
                ViewModel = ViewModel
            });
        }
    }
}
