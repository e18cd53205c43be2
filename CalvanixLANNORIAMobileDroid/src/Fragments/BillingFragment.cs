/*
 * Hosts a billing-report form in which the user picks a reporting period and an email address and
 * then requests a report download link. The period spinner either reveals two date pickers or sets
 * a fixed range ending today on the view-model. The view-model's StartDateTime and EndDateTime
 * then flow back into the pickers through WhenAnyValue subscriptions, so the view-model holds the
 * period whichever way it was chosen. Email is bound to its input, and validation messages appear
 * on the surrounding layout. UI event handlers are attached in OnStart and detached in OnStop.
 * Submit runs the link request behind a non-cancelable spinner dialog.
 */
using Android;
using Android.App;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using Google.Android.Material.AppBar;
using Google.Android.Material.TextField;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Calvanix.LANNORIA.Mobile.Droid.Extensions;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.Droid.Views;
using Calvanix.LANNORIA.Mobile.Interfaces;
using Calvanix.LANNORIA.Mobile.Models;
using Calvanix.LANNORIA.Mobile.Services;
using Calvanix.LANNORIA.Mobile.ViewModels;

namespace Calvanix.LANNORIA.Mobile.Droid.Fragments
{
    public class BillingFragment : RoutableFragment<BillingViewModel>
    {
        /// <summary>
        /// Each selection is matched by its display text against localized string resources, not by
        /// position.
        /// </summary>
        private Spinner _periodTypeSpinner;
        /// <summary>
        /// Written both by the user (DateSelected) and by the view-model subscription, so a fixed
        /// period chosen in the spinner also moves these pickers even while they are hidden.
        /// </summary>
        private MaterialDatePicker _periodStartDatePicker;
        private MaterialDatePicker _periodEndDatePicker;
        private AppCompatButton _submitButton;

        public TextInputLayout EmailInputLayout { get; set; }

        public TextInputEditText EmailInput { get; set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var rootView = inflater.Inflate(Resource.Layout.BillingFragment, container, attachToRoot: false);
            SetSupportActionBar(rootView);

            _periodTypeSpinner = rootView.FindViewById<Spinner>(Resource.Id.spin_periodType);
            _periodStartDatePicker = rootView.FindViewById<MaterialDatePicker>(Resource.Id.periodStartDatePicker);
            _periodEndDatePicker = rootView.FindViewById<MaterialDatePicker>(Resource.Id.periodEndDatePicker);

            EmailInputLayout = rootView.FindViewById<TextInputLayout>(Resource.Id.frame_email);
            // The edit box is looked up inside its TextInputLayout, so the layout must be found
            // first.
            EmailInput = EmailInputLayout.FindViewById<TextInputEditText>(Resource.Id.edit_email);

            _submitButton = rootView.FindViewById<AppCompatButton>(Resource.Id.btn_submit);

            // Two-way binding, so text typed here becomes the view-model's Email and changes to
            // Email show up in the box.
            this.Bind(ViewModel, vm => vm.Email, v => v.EmailInput.Text);
            this.BindError(vm => vm.EmailValidationMessage, EmailInputLayout);

            var subscriptions = new List<IDisposable>();

            // WhenAnyValue emits the current value on subscribe, so the pickers start out showing
            // whatever period the view-model already holds.
            subscriptions.Add(ViewModel.WhenAnyValue(x => x.StartDateTime)
                .Subscribe(startDateTime =>
                {
                    _periodStartDatePicker.SelectedDate = startDateTime;
                }));

            subscriptions.Add(ViewModel.WhenAnyValue(x => x.EndDateTime)
                .Subscribe(endDateTime =>
                {
                    _periodEndDatePicker.SelectedDate = endDateTime;
                }));

            subscriptions.Add(ViewModel.SubscribeOnExceptionThrown());

            Subscriptions = subscriptions;

            return rootView;
        }

        public override void OnStart()
        {
            base.OnStart();

            // Handlers are attached here and removed in OnStop so each is attached once per start,
            // and no events reach the view-model while the fragment is stopped.
            _periodTypeSpinner.ItemSelected += PeriodTypeSpinner_ItemSelected;
            _periodStartDatePicker.DateSelected += PeriodStartDatePicker_DateSelected;
            _periodEndDatePicker.DateSelected += PeriodEndDatePicker_DateSelected;
            _submitButton.Click += SubmitButton_Click;
        }

        public override void OnStop()
        {
            base.OnStop();

            _periodTypeSpinner.ItemSelected -= PeriodTypeSpinner_ItemSelected;
            _periodStartDatePicker.DateSelected -= PeriodStartDatePicker_DateSelected;
            _periodEndDatePicker.DateSelected -= PeriodEndDatePicker_DateSelected;
            _submitButton.Click -= SubmitButton_Click;
        }

        private void PeriodTypeSpinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            var periodType = (string)_periodTypeSpinner.GetItemAtPosition(e.Position);

            // For the arbitrary entry the user sets both dates by hand, and the view-model dates
            // are left unchanged until a picker fires.
            if (periodType == Context.GetString(Resource.String.entry_arbitraryPeriodType))
            {
                _periodStartDatePicker.Visibility = _periodEndDatePicker.Visibility = ViewStates.Visible;
            }
            else
            {
                _periodStartDatePicker.Visibility = _periodEndDatePicker.Visibility = ViewStates.Gone;

                // Any entry not matched below keeps 0 days and is treated like the current period,
                // that is today to today.
                var days = 0;

                if (periodType == Context.GetString(Resource.String.entry_currentPeriodType))
                    days = 0;
                else if (periodType == Context.GetString(Resource.String.entry_recentWeekPeriodType))
                    days = -7;
                else if (periodType == Context.GetString(Resource.String.entry_recentMonthPeriodType))
                    days = -30;

                // For example, the recent-week entry gives StartDateTime = today minus 7 days and
                // EndDateTime = today at midnight, and recent-month goes back 30 days rather than
                // one calendar month.
                ViewModel.StartDateTime = DateTime.Today.AddDays(days);
                ViewModel.EndDateTime = DateTime.Today;
            }
        }

        private void PeriodStartDatePicker_DateSelected(object sender, EventArgs<DateTime> e)
        {
            ViewModel.StartDateTime = e.Value;
        }

        private void PeriodEndDatePicker_DateSelected(object sender, EventArgs<DateTime> e)
        {
            ViewModel.EndDateTime = e.Value;
        }

        /// <summary>
        /// async void because it is an event handler, and the work is passed to
        /// ClickEventHandler.RunAsync.
        /// </summary>
        private async void SubmitButton_Click(object sender, EventArgs e)
        {
            await ClickEventHandler.RunAsync(async () =>
            {
                // Indeterminate and not cancelable, so the user cannot dismiss the spinner while
                // the request runs.
                var progressDialog = new ProgressDialog(Context, ProgressDialog.ProgressStyleSpinner)
                {
                    Indeterminate = true,
                    Cancelable = false
                };

                progressDialog.SetMessage(Context.GetText(Resource.String.PAGE_PROGRESS_DIALOG_MESSAGE));

                await Context.RunOnUiThreadWithProgress(progressDialog, async () =>
                {
                    // CancellationToken.None means this request is not tied to the fragment's
                    // token, unlike the refreshes in the other fragments.
                    await ViewModel.GetReportDownloadLinkAsync(CancellationToken.None);
                });

            });
        }
    }
}
