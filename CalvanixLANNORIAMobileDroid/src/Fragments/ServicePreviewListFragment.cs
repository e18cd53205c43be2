/*
 * Lists previews of the services in one category, taking the category id from the fragment
 * arguments. Whenever the view model's services-by-category value changes, the entry whose key
 * equals that id is passed to the list view, and the adapter the list then holds goes to the
 * subclass through OnServiceListAdapterSet. A failed reload restarts the activity on a fixed
 * services route instead of showing the error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using ReactiveUI;
using Calvanix.LANNORIA.Mobile.Droid.Adapters;
using Calvanix.LANNORIA.Mobile.Droid.Extensions;
using Calvanix.LANNORIA.Mobile.Droid.Views;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Interfaces;
using Calvanix.LANNORIA.Mobile.ViewModels;

namespace Calvanix.LANNORIA.Mobile.Droid.Fragments
{
    public abstract class ServicePreviewListFragment<T> : RoutableFragment<T>
        where T : BaseViewModel, IServiceListViewModel, new()
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.serviceListFragment2, container, false);

            // Arguments may be null here, which leaves the category id null for both the action
            // bar and the lookup below.
            var categoryId = Arguments?.GetString("categoryId");
            SetSupportActionBar(view, categoryId);
            
            var refreshView = view.FindViewById<View>(Resource.Id.refreshView);
            var exceptionView = view.FindViewById<RecoverableExceptionView>(Resource.Id.exceptionView)
                .WithAsyncRetryAction(RefreshAsync);
            var servicePreviewListView = view.FindViewById<ServicePreviewListView>(Resource.Id.servicePreviewListView);

            Subscriptions = new List<IDisposable>
            {
                ViewModel
                    .WhenAnyValue(x => x.AllServicesByCategory)
                    .Subscribe(categories =>
                    {
                        // A null value or a missing key passes null items to the list view.
                        var category = categories?.FirstOrDefault(x => x.Key == categoryId);
                        servicePreviewListView
                            .Set(category?.Items);

                        var adapter = servicePreviewListView.Adapter;
                        // The subclass hook runs only when the list view holds an adapter after
                        // Set.
                        if (adapter != null)
                        {
                            OnServiceListAdapterSet(adapter);
                        }
                    }),
                ViewModel.SubscribeOnRefresh(refreshView),
                ViewModel.SubscribeOnExceptionThrown(exceptionView, () => servicePreviewListView.Visibility)
            };

            return view;
        }

        protected abstract void OnServiceListAdapterSet(ServicesAdapter adapter);

        protected async Task RefreshAsync()
        {
            try
            {
                // Any exception, including cancellation, ends in the catch below and restarts the
                // activity.
                await ViewModel.RefreshAsync(CancellationToken);
            }
            catch
            {
                Router.RestartActivity("volnaapp://content/services/0000");
            }
        }
    }
}
