/*
 * Shows the payment menu: a banner slider plus six menu cards that open billing, bill details,
 * bank-card, Qiwi, balance-transfer or payment-terminal actions. Banners come from the view-model,
 * which starts refreshing in OnCreate and is observed through WhenAnyValue. For unauthorized users
 * the bottom card is hidden and the menu card gets extra top margin. Three cards push in-app
 * fragments; the others look up a link from the view-model's LinkService by LinkType and open it.
 * Click handlers live only between OnStart and OnStop.
 */
using Android.OS;
using Android.Views;
using ReactiveUI;
using System;
using System.Collections.Generic;
using Calvanix.LANNORIA.Mobile.Droid.Extensions;
using Calvanix.LANNORIA.Mobile.Droid.Views;
using Calvanix.LANNORIA.Mobile.Helpers;
using Calvanix.LANNORIA.Mobile.Interfaces;
using Calvanix.LANNORIA.Mobile.Models;
using Calvanix.LANNORIA.Mobile.ViewModels;

namespace Calvanix.LANNORIA.Mobile.Droid.Fragments
{
    public class PaymentFragment : RoutableFragment<PaymentViewModel>
    {
        private CardStaticItemView _billingMenuItem;
        private CardStaticItemView _detailsBillMenuItem;
        private CardStaticItemView _creditCarMenuItem;
        private CardStaticItemView _qiwiMenuItem;
        private CardStaticItemView _transferMenuItem;
        private CardStaticItemView _terminalsMenuItem;
        private SliderView _sliderView;

        /// <summary>
        /// async void lifecycle override: the refresh runs in the background and its Banners value
        /// reaches the slider through the subscription in OnCreateView.
        /// </summary>
        public override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            await ViewModel.RefreshAsync(CancellationToken);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var rootView = inflater.Inflate(Resource.Layout.PaymentFragment, container, attachToRoot: false);
            SetSupportActionBar(rootView);

            // Checked only when the view is created, so a change in authorization takes effect the
            // next time this view is built.
            if (!ServiceLocator.Instance.Get<IAuthorizationService>().IsAuthorized)
            {
                rootView.FindViewById<AndroidX.CardView.Widget.CardView>(Resource.Id.vg_bottom).Visibility = ViewStates.Gone;

                // The margin is set only if the card's layout params support margins. GetDimension
                // returns pixels as a float, and the int cast truncates it.
                if (rootView.FindViewById<AndroidX.CardView.Widget.CardView>(Resource.Id.vg_menu).LayoutParameters is ViewGroup.MarginLayoutParams layaoutParameters)
                    layaoutParameters.TopMargin = (int)Resources.GetDimension(Resource.Dimension.material_margin_double_medium);
            }

            _billingMenuItem = rootView.FindViewById<CardStaticItemView>(Resource.Id.btnBillsMenu);
            _detailsBillMenuItem = rootView.FindViewById<CardStaticItemView>(Resource.Id.btnDetailsMenu);
            _creditCarMenuItem = rootView.FindViewById<CardStaticItemView>(Resource.Id.btnCarMenu);
            _qiwiMenuItem = rootView.FindViewById<CardStaticItemView>(Resource.Id.btnQiwiMenu);
            _transferMenuItem = rootView.FindViewById<CardStaticItemView>(Resource.Id.btnTransferMenu);
            _terminalsMenuItem = rootView.FindViewById<CardStaticItemView>(Resource.Id.btnTerminalsMenu);
            _sliderView = rootView.FindViewById<SliderView>(Resource.Id.viewPagerImages);

            var subscriptions = new List<IDisposable>();

            subscriptions.Add(ViewModel.WhenAnyValue(x => x.Banners)
                .Subscribe(items =>
                {
                    // Null banners are skipped, so the slider keeps its previous items until real
                    // data arrives.
                    if (items == null)
                        return;

                    _sliderView.SetItems(items);
                }));

            subscriptions.Add(ViewModel.SubscribeOnExceptionThrown());

            Subscriptions = subscriptions;

            return rootView;
        }

        public override void OnStart()
        {
            base.OnStart();

            // Attached on each start and removed on each stop, keeping exactly one subscription
            // per card while visible.
            _billingMenuItem.Click += BillMenuItem_Click;
            _detailsBillMenuItem.Click += DetailsBillMenuItem_Click;
            _creditCarMenuItem.Click += CreditCardMenuItem_Click;
            _qiwiMenuItem.Click += QiwiMenuItem_Click;
            _transferMenuItem.Click += TransferMenuItem_Click;
            _terminalsMenuItem.Click += TerminalsMenuItem_Click;
        }

        public override void OnStop()
        {
            base.OnStop();

            _billingMenuItem.Click -= BillMenuItem_Click;
            _detailsBillMenuItem.Click -= DetailsBillMenuItem_Click;
            _creditCarMenuItem.Click -= CreditCardMenuItem_Click;
            _qiwiMenuItem.Click -= QiwiMenuItem_Click;
            _transferMenuItem.Click -= TransferMenuItem_Click;
            _terminalsMenuItem.Click -= TerminalsMenuItem_Click;
        }

        private void BillMenuItem_Click(object sender, EventArgs e)
        {
            Add<BillingFragment>();
        }

        private void DetailsBillMenuItem_Click(object sender, EventArgs e)
        {
            Add<DetailsBillCategoriesFragment>();
        }

        private void CreditCardMenuItem_Click(object sender, EventArgs e)
        {
            // The card is resolved to a link item by LinkType at click time, and Open acts on
            // whatever LinkService returns.
            var linkItem = ViewModel.LinkService.Get(LinkType.BankCard);

            Open(linkItem);
        }

        private void QiwiMenuItem_Click(object sender, EventArgs e)
        {
            var linkItem = ViewModel.LinkService.Get(LinkType.Qiwi);

            Open(linkItem);
        }

        private void TransferMenuItem_Click(object sender, EventArgs e)
        {
            var linkItem = ViewModel.LinkService.Get(LinkType.BalanceTransfer);

            Open(linkItem);
        }

        private void TerminalsMenuItem_Click(object sender, EventArgs e)
        {
            Add<TerminalsMapFragment>();
        }
    }
}
