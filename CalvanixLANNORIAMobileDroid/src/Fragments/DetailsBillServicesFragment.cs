/*
 * Shows the services billed under the category picked on the categories screen. It shares that
 * screen's DetailsBillCategoriesViewModel, so the loaded bill, username, period and
 * CurrentCategoryId all carry over. OnCreate reloads through the shared view model, and
 * OnCreateView sets the title from the category name and binds period, refresh, error and bill
 * data to views. Changing the period reloads the whole bill, and the services are looked up again
 * by the same category id. An empty services list shows the empty-state view.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using Android.OS;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using ReactiveUI;
using Calvanix.LANNORIA.Mobile.Droid.Adapters;
using Calvanix.LANNORIA.Mobile.Droid.Extensions;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.Droid.Views;
using Calvanix.LANNORIA.Mobile.ViewModels;
using OxyPlot.Xamarin.Android;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.AccountService;

namespace Calvanix.LANNORIA.Mobile.Droid.Fragments
{
    public class DetailsBillServicesFragment : RoutableFragment<DetailsBillCategoriesViewModel>
    {
        private static readonly string TAG = "DetailsBillServicesFragment";

        private PeriodSpinner _periodSpinner;

        /// <summary>
        /// Reloads with the period already chosen on the categories screen, since CurrentPeriod
        /// lives on the shared view model.
        /// </summary>
        public override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            await RefreshAsync();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var layout = inflater.Inflate(Resource.Layout.fragment_detailservices_bill, container, false);
    
            // Title is the name of the selected category; if no category matches, the title is
            // left as the layout declares it.
            SetSupportActionBar(
                layout,
                ViewModel?.DetailsBillData?.DetailsCategoryList?.Find(x => x.IdCategory == ViewModel.CurrentCategoryId)?.NameCategory);

            var mainView = layout.FindViewById(Resource.Id.scrollView);
            mainView.Visibility = ViewStates.Gone;
            // In this layout the services list reuses the categoriesRecyclerView id.
            var servicesRecyclerView = layout.FindViewById<RecyclerView>(Resource.Id.categoriesRecyclerView);
            var refreshLayout = layout.FindViewById(Resource.Id.refreshLayout);
            var exceptionView = layout.FindViewById<RecoverableExceptionView>(Resource.Id.exceptionView)
                .WithAsyncRetryAction(RefreshAsync);

            _periodSpinner = layout.FindViewById<PeriodSpinner>(Resource.Id.periodSpinner);

            var noDataInListView = layout.FindViewById(Resource.Id.noDataInListView);

            Subscriptions = new List<IDisposable>
            {
                ViewModel
                    .WhenAnyValue(x => x.CurrentPeriod)
                    .Subscribe(currentPeriod => _periodSpinner.SetSelection(currentPeriod)),

                ViewModel
                    .WhenAnyValue(x => x.Periods)
                    .Subscribe(periods => _periodSpinner.SetItems(periods)),

                ViewModel.SubscribeOnRefresh(refreshLayout),

                ViewModel.SubscribeOnExceptionThrown(
                    exceptionView,
                    () => mainView.Visibility = ViewStates.Gone),

                ViewModel
                    .WhenAnyValue(x => x.DetailsBillData)
                    .Subscribe(detailsBillData =>
                    {
                        // A reply with no categories, a missing category or a null service list
                        // becomes an empty list, so the empty-state view shows instead of a crash.
                        if (detailsBillData != null)
                        {
                            // The lookup runs on every bill update, so after a period change the
                            // list shows the same category's services for the new period.
                            List<DetailsService> list =
                                ViewModel?.DetailsBillData?.DetailsCategoryList?.Find(x =>
                                    x.IdCategory == ViewModel.CurrentCategoryId)?.DetailsServiceList;

                            if (list == null)
                            {
                                list = new List<DetailsService>();
                            }


                            var detailsBillServicesAdapter = new DetailsBillServicesAdapter(Activity, list);

                            servicesRecyclerView.SetAdapter(
                                detailsBillServicesAdapter, ItemDecorationType.None,
                                layoutManager: null);

                            mainView.Visibility = ViewStates.Visible;
                            // A successful reply clears an error view left over from an earlier
                            // failed load.
                            exceptionView.Visibility = ViewStates.Gone;
                            // The empty-state view and the list are shown together; the
                            // empty-state view is only visible when the list has no services.
                            if (list.ArePresent())
                            {
                                noDataInListView.Visibility = ViewStates.Gone;
                            }
                            else
                            {
                                noDataInListView.Visibility = ViewStates.Visible;
                            }

                            
                        }
                    }),
            };

            return layout;
        }

        public override void OnStart()
        {
            base.OnStart();

            // Attached only while started, mirroring the categories screen, so selections cannot
            // reload while the fragment is stopped.
            _periodSpinner.ItemSelected += PeriodSpinner_ItemSelected;
        }

        public override void OnStop()
        {
            base.OnStop();

            _periodSpinner.ItemSelected -= PeriodSpinner_ItemSelected;
        }

        private async Task RefreshAsync()
        {
            await ViewModel.RefreshAsync(CancellationToken);
        }

        private async void PeriodSpinner_ItemSelected(object sender, EventArgs<DateTime> e)
        {
            // The shared view model's period changes too, so the categories screen shows the same
            // period when the user goes back.
            ViewModel.CurrentPeriod = e.Value;

            await RefreshAsync();
        }
    }
}
