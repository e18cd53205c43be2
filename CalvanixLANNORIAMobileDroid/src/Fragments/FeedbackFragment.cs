/*
 * Shows support telephone numbers and entry points to help screens for a FeedbackViewModel.
 * OnCreate requests the numbers, and OnCreateView binds the toll-free and Calrivik numbers to
 * their text views, hiding the whole numbers block while the toll-free number is not present.
 * Click handlers come from the CheeseBind OnClick attributes through Cheeseknife.Bind, and
 * OnDestroyView undoes them with Cheeseknife.Reset. Each handler pushes another fragment; three of
 * them open the feedback form, two of those with a preset theme.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using CheeseBind;
using ReactiveUI;
using Calvanix.LANNORIA.Mobile.Droid.Extensions;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.FeedbackService;
using Calvanix.LANNORIA.Mobile.ViewModels;
using System;
using System.Collections.Generic;

namespace Calvanix.LANNORIA.Mobile.Droid.Fragments
{
    public class FeedbackFragment : RoutableFragment<FeedbackViewModel>
    {
        /// <summary>
        /// Found by hand rather than by Cheeseknife; its visibility follows only
        /// TollFreeTelephoneNumber.
        /// </summary>
        public View TelephoneNumbers { get; set; }

        public TextView TollFreeTelephoneNumberTextView { get; set; }
        public TextView CalrivikTelephoneNumberTextView { get; set; }

        public override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            await ViewModel.RefreshTelephoneNumbersAsync(CancellationToken);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_feedback, container, false);

            // Attaches the [OnClick] methods below to their views in this layout.
            Cheeseknife.Bind(this, view);

            SetSupportActionBar(view);

            TelephoneNumbers = view.FindViewById<View>(Resource.Id.telephone_numbers_layout);

            TollFreeTelephoneNumberTextView = TelephoneNumbers.FindViewById<TextView>(Resource.Id.toll_free_telephone_number_text_view);
            CalrivikTelephoneNumberTextView = TelephoneNumbers.FindViewById<TextView>(Resource.Id.calrivik_telephone_number_text_view);

            Subscriptions = new List<IDisposable>
            {
                ViewModel.WhenAnyValue(vm => vm.TollFreeTelephoneNumber)
                         .Subscribe((telephoneNumber) =>
                         {
                             // A toll-free number that is not present hides both numbers, even
                             // when the Calrivik number has a value.
                             TelephoneNumbers.Visibility = telephoneNumber.IsPresent()
                                 ? ViewStates.Visible
                                 : ViewStates.Gone;
                         }),

                ViewModel.SubscribeOnExceptionThrown()
            };

            // ReactiveUI two-way bindings fill the text views from the view model's numbers.
            this.Bind(ViewModel, vm => vm.TollFreeTelephoneNumber, v => v.TollFreeTelephoneNumberTextView.Text);
            this.Bind(ViewModel, vm => vm.CalrivikTelephoneNumber, v => v.CalrivikTelephoneNumberTextView.Text);
            
            return view;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            // Detaches the click handlers that Cheeseknife.Bind attached in OnCreateView.
            Cheeseknife.Reset(this);
        }

        [OnClick(Resource.Id.contact_support_layout)]
        private void ContactSupport_Click(object sender, System.EventArgs e)
        {
            // Opens the form with no theme argument, unlike the outage and bug entries.
            this.Add<FeedbackFormFragment>();
        }

        [OnClick(Resource.Id.frequently_asked_questions_layout)]
        private void FrequentlyAskedQuestions_Click(object sender, System.EventArgs e)
        {
            this.Add<SupportFragment>();
        }

        [OnClick(Resource.Id.report_outage_layout)]
        private void ReportOutage_Click(object sender, System.EventArgs e)
        {
            // The theme is passed as the integer value of the Theme enum under the key "theme".
            this.Add<FeedbackFormFragment>
            (
                new BundleBuilder()
                    .PutInt("theme", (int)Theme.Outage)
            );
        }

        [OnClick(Resource.Id.report_bug_layout)]
        private void ReportBug_Click(object sender, System.EventArgs e)
        {
            this.Add<FeedbackFormFragment>
            (
                new BundleBuilder()
                    .PutInt("theme", (int)Theme.Bug)
            );
        }

        [OnClick(Resource.Id.about_app_layout)]
        private void AboutApp_Click(object sender, System.EventArgs e)
        {
            this.Add<AboutFragment>();
        }
    }
}
