/*
 * Shows one user's bill for a chosen period as a donut chart of charges by category, a total, and
 * a tappable category list. OnCreate fills the periods, reads the username from the arguments and
 * starts the first load. OnCreateView binds the view model's period, period list, refresh state,
 * error state and bill data to views through Subscriptions. Picking a period in the spinner sets
 * CurrentPeriod and reloads; the spinner handler is attached only between OnStart and OnStop.
 * Tapping a category stores its id on the same view model instance and opens
 * DetailsBillServicesFragment with that instance.
 */
using System;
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
using Android.Content;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.AccountService;
using Calvanix.LANNORIA.Mobile.Helpers;
using Android.Widget;
using OxyPlot;
using OxyPlot.Series;
using Calvanix.LANNORIA.Mobile.Droid;

namespace Calvanix.LANNORIA.Mobile.Droid.Fragments
{
    public class DetailsBillCategoriesFragment : RoutableFragment<DetailsBillCategoriesViewModel>
    {
        /// <summary>
        /// Log tag used when GetCategoryColor logs the colour it resolved.
        /// </summary>
        private static readonly string TAG = "DetailsBillCategoriesFragment";

        /// <summary>
        /// Kept as a field because OnStart and OnStop attach and detach the selection handler on
        /// the spinner that OnCreateView finds.
        /// </summary>
        private PeriodSpinner _periodSpinner;

        /// <summary>
        /// The load starts here, before the view exists. Its result reaches the views through the
        /// DetailsBillData subscription made later in OnCreateView.
        /// </summary>
        public override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ViewModel.SetPeriods();
            // The arguments must carry "username". It is set before the RefreshAsync call below,
            // so the first load already has it.
            ViewModel.Username = Arguments.GetString("username");

            await RefreshAsync();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var layout = inflater.Inflate(Resource.Layout.fragment_detail_bill, container, false);

            SetSupportActionBar(layout, Resource.String.UserBillTitle);

            var mainView = layout.FindViewById(Resource.Id.scrollView);
            // The content stays hidden until a reply with at least one category arrives.
            mainView.Visibility = ViewStates.Gone;
            var categoriesRecyclerView = layout.FindViewById<RecyclerView>(Resource.Id.categoriesRecyclerView);
            var refreshLayout = layout.FindViewById(Resource.Id.refreshLayout);
            // The retry action on the error view reruns the same load as OnCreate.
            var exceptionView = layout.FindViewById<RecoverableExceptionView>(Resource.Id.exceptionView)
                .WithAsyncRetryAction(RefreshAsync);

            var plotView = layout.FindViewById<PlotView>(Resource.Id.plotView);
            var plotSumView = layout.FindViewById<TextView>(Resource.Id.plotSumView);

            _periodSpinner = layout.FindViewById<PeriodSpinner>(Resource.Id.periodSpinner);

            // WhenAnyValue also emits the current value when subscribed, so data loaded before the
            // view was created still fills these views.
            Subscriptions = new System.Collections.Generic.List<IDisposable>
            {
                ViewModel
                    .WhenAnyValue(x => x.CurrentPeriod)
                    .Subscribe(currentPeriod =>
                    {
                        _periodSpinner.SetSelection(currentPeriod);
                    }),

                ViewModel
                    .WhenAnyValue(x => x.Periods)
                    .Subscribe(periods =>
                    {
                        _periodSpinner.SetItems(periods);
                    }),

                ViewModel.SubscribeOnRefresh(refreshLayout),

                ViewModel.SubscribeOnExceptionThrown(
                    exceptionView,
                    () => mainView.Visibility = ViewStates.Gone),

                ViewModel
                    .WhenAnyValue(x => x.DetailsBillData)
                    .Subscribe(detailsBillData =>
                    {
                        // Chart, list and total are rebuilt only when the reply has at least one
                        // category; an empty reply hides the screen.
                        if (detailsBillData?.DetailsCategoryList.ArePresent() == true)
                        {
                            // A new adapter is built on every bill update, so the list always
                            // reflects the latest reply.
                            categoriesRecyclerView.SetAdapter(
                                GetAdapter(), ItemDecorationType.None,
                                layoutManager: null);

                            mainView.Visibility = ViewStates.Visible;
                            // This reads ViewModel.DetailsBillData rather than the lambda
                            // argument; both hold the value that triggered this callback.
                            RefreshPieChart(Activity, plotView, ViewModel?.DetailsBillData);

                            // The total is formatted with two decimals in invariant culture, for
                            // example 1234.5 becomes "1,234.50 ₽".
                            plotSumView.Text = $"{ViewModel?.DetailsBillData?.SumCharges.ToString("N2", System.Globalization.CultureInfo.InvariantCulture)} ₽";
                        }
                        else
                        {
                            mainView.Visibility = ViewStates.Gone;
                        }
                    }),
            };

            return layout;
        }

        public override void OnStart()
        {
            base.OnStart();

            // Attached only while started, so spinner selections cannot trigger reloads while the
            // fragment is stopped.
            _periodSpinner.ItemSelected += PeriodSpinner_ItemSelected;
        }

        public override void OnStop()
        {
            base.OnStop();

            _periodSpinner.ItemSelected -= PeriodSpinner_ItemSelected;
        }

        private async Task RefreshAsync()
        {
            // Uses the base fragment's CancellationToken for the load.
            await ViewModel.RefreshAsync(CancellationToken);
        }

        private async void PeriodSpinner_ItemSelected(object sender, EventArgs<DateTime> e)
        {
            // Setting CurrentPeriod also updates the spinner's selection through the CurrentPeriod
            // subscription before the reload.
            ViewModel.CurrentPeriod = e.Value;

            await RefreshAsync();
        }

        private RecyclerView.Adapter GetAdapter()
        {
            // The adapter shows the current reply's categories; its ItemClick carries the tapped
            // category's id.
            var datailsBillCategoriesAdapter = new DetailsBillCategoriesAdapter(
				Activity,
				ViewModel?.DetailsBillData?.DetailsCategoryList);

            datailsBillCategoriesAdapter.ItemClick += (s, e) =>
            {
                // DetailsBillServicesFragment reads CurrentCategoryId from this same view model to
                // find the category to show.
                ViewModel.CurrentCategoryId = e.Value;

                Router.Add(new DetailsBillServicesFragment
                {
                    ViewModel = ViewModel,
                });
            };

            return datailsBillCategoriesAdapter;
        }
        
        /// <summary>
        /// Builds a ring chart: InnerDiameter 0.5 cuts out the centre, and the null label formats
        /// turn slice labels off.
        /// </summary>
        private void RefreshPieChart(Context context, PlotView plotView, DetailsBillData detailsBillData)
        {
            // Create the plot model
            var model = new PlotModel();
            
            var pieSeries = new PieSeries();
            pieSeries.InsideLabelPosition = 0.0;
            pieSeries.InsideLabelFormat = null;
            pieSeries.InnerDiameter = 0.5;
            pieSeries.Stroke = OxyColor.Parse("#FFFFFF");

            pieSeries.StrokeThickness = 0.0;


            foreach (DetailsCategory category in detailsBillData?.DetailsCategoryList)
            {
                // Each slice is sized by the category's SumCharges and coloured from its category
                // id.
                pieSeries.Slices.Add(new PieSlice("", category.SumCharges)
                {
                    Fill = OxyColor.Parse(GetCategoryColor(context, category.IdCategory)),
                });

                pieSeries.OutsideLabelFormat = null;
            }

            // When the total is zero, every slice has zero size and nothing would be drawn. A grey
            // slice of weight 1 with a grey stroke then draws a full grey ring instead.
            if (detailsBillData != null && detailsBillData.SumCharges == 0)
            {
                pieSeries.Slices.Add(new PieSlice("", 1)
                {
                    Fill = OxyColor.Parse("#E0E0E0"),
                });

                pieSeries.Stroke = OxyColor.Parse("#E0E0E0");
            }


            model.Series.Add(pieSeries);

            plotView.Model = model;
        }

        /// <summary>
        /// Maps category ids 1 to 6 to their colour resources; any other id falls back to
        /// category_one. Returns the colour as a "#AARRGGBB" string that OxyColor.Parse accepts.
        /// </summary>
        private String GetCategoryColor(Context context, int idCategory)
        {
            int res;

            switch (idCategory)
            {
                case 1:
                    res = Resource.Color.category_internet;
                    break;
                case 2:
                    res = Resource.Color.category_vps;
                    break;
                case 3:
                    res = Resource.Color.category_tv;
                    break;
                case 4:
                    res = Resource.Color.category_phone;
                    break;
                case 5:
                    res = Resource.Color.category_additional;
                    break;
                case 6:
                    res = Resource.Color.category_iot;
                    break;
                default:
                    res = Resource.Color.category_one;
                    break;
            }

            // GetColor returns a packed ARGB int, and X8 writes it as eight hex digits. For
            // example, opaque red 0xFFFF0000 becomes "#FFFF0000".
            var color = $"#{AndroidX.Core.Content.ContextCompat.GetColor(context, res):X8}";
            LogHelper.D(TAG, $"color = {color}");
            return color;
        }
    }
}
