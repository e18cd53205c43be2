/*
 * Shows a day-filtered, paged list of events bound to an EventListViewModel. OnCreate starts the
 * first load, and OnCreateView finds the views and subscribes to the view model's refresh state,
 * exceptions, Date and Items. OnStart attaches the user input handlers and OnStop detaches them.
 * Picking or clearing a date sets ViewModel.Date, whose subscription updates the date header and
 * triggers a refresh; the resulting Items reach SetEvents, which builds the adapter once and
 * afterwards either announces an appended page or redraws. Scrolling to the very bottom asks the
 * view model for the next page.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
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
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Calvanix.LANNORIA.Mobile.Droid.Fragments
{
    public class EventsFragment : RoutableFragment<EventListViewModel>
    {
        /// <summary>
        /// Serves both as the error view with a retry action and as the empty-day message shown by
        /// SetEvents.
        /// </summary>
        private RecoverableExceptionView _exceptionMessageView;
        private SwipeRefreshLayout _swipeRefreshLayout;
        private NestedScrollView _scrollView;
        private RecyclerView _recyclerView;

        /// <summary>
        /// Created for the first list that SetEvents lets through and reused after that, so paging
        /// can announce only the inserted rows.
        /// </summary>
        private EventsAdapter _adapter;

        /// <summary>
        /// SetDate shows either this prompt (no day chosen) or the selected-date header with its
        /// clear button, never both.
        /// </summary>
        private LinearLayout _emptyDateLayout;
        private RelativeLayout _selectedDateLayout;
        private TextView _selectedDateTextView;
        private AppCompatImageView _clearSelectedDateButton;

        /// <summary>
        /// The first load starts here, before any view exists; its result still reaches SetEvents
        /// because WhenAnyValue emits the current Items on subscription.
        /// </summary>
        public override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            await ViewModel.RefreshAsync(CancellationToken);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_events, container, false);
            
            SetSupportActionBar(view);

            // The retry action goes through RefreshAsync, which hides this view again before
            // reloading.
            _exceptionMessageView = view.FindViewById<RecoverableExceptionView>(Resource.Id.exception_message_view)
                                        .WithAsyncRetryAction(RefreshAsync);
            _swipeRefreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.swipe_refresh_layout);
            _scrollView = view.FindViewById<NestedScrollView>(Resource.Id.scroll_view);
            _recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recycler_view);

            _emptyDateLayout = view.FindViewById<LinearLayout>(Resource.Id.select_date_layout);
            _selectedDateLayout = view.FindViewById<RelativeLayout>(Resource.Id.selected_date_layout);
            _selectedDateTextView = _selectedDateLayout.FindViewById<TextView>(Resource.Id.selected_date_text_view);
            _clearSelectedDateButton = _selectedDateLayout.FindViewById<AppCompatImageView>(Resource.Id.cancel_date_button);

            // The list sits inside a NestedScrollView, so its own nested scrolling is turned off
            // and paging is driven by ScrollView_ScrollChange instead.
            ViewCompat.SetNestedScrollingEnabled(_recyclerView, false);

            // WhenAnyValue emits the current value when subscribed, so SetDate runs once
            // immediately with the current Date and issues a refresh as well.
            Subscriptions = new List<IDisposable>
            {
                ViewModel.SubscribeOnRefresh(_swipeRefreshLayout),
                ViewModel.SubscribeOnExceptionThrown(_exceptionMessageView, () => _recyclerView.Visibility),
                ViewModel.WhenAnyValue(vm => vm.Date)
                         .Subscribe(async (date) => await SetDate(date)),
                ViewModel.WhenAnyValue(vm => vm.Items)
                         .Subscribe(SetEvents)
            };

            return view;
        }

        private async Task SetDate(DateTime date)
        {
            // default(DateTime) stands for "no day chosen"; ClearSelectedDateButton_Click sets
            // Date back to it.
            if (date == default)
            {
                _selectedDateLayout.Visibility = ViewStates.Gone;
                _emptyDateLayout.Visibility = ViewStates.Visible;
            }
            else
            {
                // Day names are lowercase in the ru-RU culture, so the first character is
                // capitalised before display.
                var text = date.ToString("dddd, d MMMM yyyy", new CultureInfo("ru-RU"));
                _selectedDateTextView.Text = char.ToUpper(text.First()) + text.Substring(1);
                _emptyDateLayout.Visibility = ViewStates.Gone;
                _selectedDateLayout.Visibility = ViewStates.Visible;
            }

            // Every date change, including clearing it, reloads the list for the new filter.
            await RefreshAsync();
        }

        private void SetEvents(List<Content<Event>> events)
        {
            // Items can be null before the first load completes; the current view is then left
            // untouched.
            if (events is null)
            {
                return;
            }

            // An empty result counts as "nothing that day" only when a date is picked; an empty
            // list with no date falls through and is shown as an empty list.
            if (!events.Any() && ViewModel.Date != default)
            {
                _recyclerView.Visibility = ViewStates.Gone;
                _exceptionMessageView.SetMessage("В выбранный день\nнет мероприятий", Resource.Drawable.ic_event);
                return;
            }
            else
            {
                _exceptionMessageView.Visibility = ViewStates.Gone;
                _recyclerView.Visibility = ViewStates.Visible;
            }

            if (_adapter is null)
            {
                _adapter = new EventsAdapter(Context, events);
                _adapter.ItemClick += Adapter_ItemClick;

                _recyclerView.SetAdapter(_adapter, ItemDecorationType.Line, LinearLayoutOrientation.Vertical);
            }
            else
            {
                // Captured before Items is replaced so the old and new lists can be compared.
                var previousItems = _adapter.Items;
                var previousItemCount = _adapter.ItemCount;

                _adapter.Items = events;

                var nextItemCount = _adapter.ItemCount;

                // A longer list that starts with the shown items is a page appended by
                // LoadMoreAsync, so only the new tail is announced. For example, going from 20 to
                // 30 items inserts 10 at position 20. Any other list, as after a refresh or a
                // change of day, redraws everything.
                if (previousItemCount < nextItemCount && events.Take(previousItemCount).SequenceEqual(previousItems))
                {
                    _adapter.NotifyItemRangeInserted(previousItemCount, nextItemCount - previousItemCount);
                }
                else
                {
                    _adapter.NotifyDataSetChanged();
                }
            }
        }

        private void Adapter_ItemClick(object sender, Helpers.EventArgs<long> e)
        {
            // Opens the detail fragment for the clicked id, giving it this list's view model as
            // its inner view model.
            Router.Add(new EventFragment
            {
                Arguments = new BundleBuilder()
                                .PutLong("id", e.Value),

                ViewModel = new EventViewModel { InnerViewModel = ViewModel }
            });
        }

        public override void OnStart()
        {
            base.OnStart();

            // Handlers are attached here and removed in OnStop, so no input is handled while the
            // fragment is stopped.
            _swipeRefreshLayout.Refresh += SwipeRefreshLayout_Refresh;
            _scrollView.ScrollChange += ScrollView_ScrollChange;

            _emptyDateLayout.Click += Date_Click;
            _selectedDateTextView.Click += Date_Click;
            _clearSelectedDateButton.Click += ClearSelectedDateButton_Click;
        }

        public override void OnPause()
        {
            base.OnPause();

            // Stops any refresh spinner left running when the fragment is paused.
            _swipeRefreshLayout.Refreshing = false;
            _swipeRefreshLayout.DestroyDrawingCache();
            _swipeRefreshLayout.ClearAnimation();
        }

        public override void OnStop()
        {
            base.OnStop();

            _swipeRefreshLayout.Refresh -= SwipeRefreshLayout_Refresh;
            _scrollView.ScrollChange -= ScrollView_ScrollChange;

            _emptyDateLayout.Click -= Date_Click;
            _selectedDateTextView.Click -= Date_Click;
            _clearSelectedDateButton.Click -= ClearSelectedDateButton_Click;
        }

        private async void SwipeRefreshLayout_Refresh(object sender, EventArgs e)
        {
            await RefreshAsync();
        }

        private async void ScrollView_ScrollChange(object sender, NestedScrollView.ScrollChangeEventArgs e)
        {
            // Fires only when the viewport reaches exactly the list's bottom edge: with the bottom
            // at 2000, a height of 600 and ScrollY 1400, the difference is 0 and the next page is
            // requested.
            if (_recyclerView.Bottom - (_scrollView.Height + e.ScrollY) == 0)
            {
                await ViewModel.LoadMoreAsync(CancellationToken);
            }
        }

        private void Date_Click(object sender, EventArgs e)
        {
            ClickEventHandler.Run(() =>
            {
                // The picker opens on today when no day is chosen, otherwise on the chosen day.
                var date = ViewModel.Date == default
                    ? DateTime.Today
                    : ViewModel.Date;

                // DatePickerDialog months are zero-based, hence Month - 1; the picked date is
                // assigned to Date, whose subscription then calls SetDate.
                var dialog = new DatePickerDialog(Context, (dialogSender, args) =>
                {
                    ViewModel.Date = args.Date;
                }, date.Year, date.Month - 1, date.Day);

                dialog.Show();
            });
        }

        private void ClearSelectedDateButton_Click(object sender, EventArgs e)
        {
            ClickEventHandler.Run(() =>
            {
                ViewModel.Date = default;
            });
        }

        private async Task RefreshAsync()
        {
            // Hides any earlier error or empty-day message before reloading, so a new outcome can
            // show it again.
            _exceptionMessageView.Visibility = ViewStates.Gone;

            await ViewModel.RefreshAsync(CancellationToken);
        }
    }
}
