/*
 * Home screen bound to HomeViewModel. Creating the fragment starts a data refresh. OnCreateView
 * inflates the layout, looks up the views, and subscribes them to view model properties so cities,
 * banners and company news flow into the spinner, sliders and list. OnStart attaches every click,
 * refresh, scroll and selection handler, and OnStop detaches the same set. That keeps handlers
 * live only while the fragment is started and stops them from stacking up across restarts. Most
 * handlers navigate by adding another fragment or opening a link from the view model's
 * LinkService.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using AndroidX.ViewPager.Widget;
using ReactiveUI;
using Calvanix.LANNORIA.Mobile.Droid.Adapters;
using Calvanix.LANNORIA.Mobile.Droid.Extensions;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.Droid.Views;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Models;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;
using Calvanix.LANNORIA.Mobile.ViewModels;

namespace Calvanix.LANNORIA.Mobile.Droid.Fragments
{
    public class HomeFragment : RoutableFragment<HomeViewModel>
    {
        View _loginActionButton;
        /// <summary>
        /// Shared by the refresh subscription, OnPause and the slider scroll handler, which all
        /// read or set its state.
        /// </summary>
        public SwipeRefreshLayout _swipeRefreshLayout;
        LocationSpinner _locationSpinner;
        SliderView _sliderView;
        View _navigationButtonTopUp,
             _navigationButtonPlans,
             _navigationButtonJoin,
             _navigationButtonWhereToBuy;
        View _crimeaDisclosureIndicator,
             _crimeaLandmarks,
             _crimeaEvents,
             _crimeaNews;
        SliderView _advantagesSliderView;
        View _companyNewsDisclosureIndicator;
        RecyclerView _companyNewsRecyclerView;
        /// <summary>
        /// Created lazily by the CompanyNews subscription the first time non-empty news arrives,
        /// then reused for later updates.
        /// </summary>
        ArticlesAdapter _companyNewsAdapter;
        View _socialIconVKontakte,
            _socialIconFacebook,
            _socialIconInstagram,
            _socialIconYouTube;

        /// <summary>
        /// Because this is async void, OnCreate returns at the await and the refresh can finish
        /// after OnCreateView has run. The WhenAnyValue subscriptions emit the current value as
        /// soon as they subscribe and again on each change, so loaded data still reaches the views.
        /// </summary>
        public override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Needed for Android to call OnCreateOptionsMenu and OnOptionsItemSelected on this
            // fragment.
            HasOptionsMenu = true;

            await ViewModel.RefreshAsync(CancellationToken);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_home, container, false);

            SetSupportActionBar(view);

            _loginActionButton = view.FindViewById(Resource.Id.action_authorization);
            _swipeRefreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.swipeRefreshLayout);
            _locationSpinner = view.FindViewById<LocationSpinner>(Resource.Id.spinnerLocation);
            _sliderView = view.FindViewById<SliderView>(Resource.Id.sliderView);
            // These fields are typed as View although the layout holds TextViews, because only
            // their Click events are used.
            _navigationButtonTopUp = view.FindViewById<TextView>(Resource.Id.tvTopUp);
            _navigationButtonPlans = view.FindViewById<TextView>(Resource.Id.tvPlans);
            _navigationButtonJoin = view.FindViewById<TextView>(Resource.Id.tvJoin);
            _navigationButtonWhereToBuy = view.FindViewById<TextView>(Resource.Id.tvWhereToBuy);
            _crimeaDisclosureIndicator = view.FindViewById<TextView>(Resource.Id.tv_crimea_disclosure_indicator);
            _crimeaLandmarks = view.FindViewById<View>(Resource.Id.cardViewCrimeaLandmarks);
            _crimeaEvents = view.FindViewById<View>(Resource.Id.cardViewCrimeaEvents);
            _crimeaNews = view.FindViewById<View>(Resource.Id.cardViewCrimeaNews);
            _advantagesSliderView = view.FindViewById<SliderView>(Resource.Id.advantagesSliderView);
            _companyNewsDisclosureIndicator = view.FindViewById<TextView>(Resource.Id.textViewCompanyNewsDisclosureIndicator);
            _companyNewsRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerViewCompanyNews);
            _socialIconVKontakte = view.FindViewById<ImageView>(Resource.Id.imageViewSocialVKontakte);
            _socialIconFacebook = view.FindViewById<ImageView>(Resource.Id.imageViewSocialFacebook);
            _socialIconInstagram = view.FindViewById<ImageView>(Resource.Id.imageViewSocialInstagram);
            _socialIconYouTube = view.FindViewById<ImageView>(Resource.Id.imageViewSocialYouTube);

            // Each subscription pushes a view model property into one view. Empty banner or news
            // emissions return early, so the views keep what they last showed instead of being
            // cleared.
            Subscriptions = new List<IDisposable>
            {
                ViewModel.SubscribeOnRefresh(_swipeRefreshLayout),
                ViewModel.SubscribeOnExceptionThrown(),
                ViewModel.WhenAnyValue(x => x.CurrentCity)
                    .Subscribe(currentCity =>
                    {
                        _locationSpinner.SetSelection(currentCity);
                    }),
                ViewModel.WhenAnyValue(x => x.Cities)
                    .Subscribe(cities =>
                    {
                        _locationSpinner.SetItems(cities);
                    }),
                ViewModel.WhenAnyValue(x => x.LargeBanners)
                    .Subscribe(items =>
                    {
                        if (items.AreMissing())
                            return;

                        _sliderView.SetItems(items);
                    }),
                ViewModel.WhenAnyValue(x => x.SmallBanners)
                    .Subscribe(items =>
                    {
                        if (items.AreMissing())
                            return;

                        _advantagesSliderView.SetItems(items);
                    }),
                ViewModel.WhenAnyValue(x => x.CompanyNews)
                    .Subscribe(companyNews =>
                    {
                        if (companyNews.AreMissing())
                            return;

                        // The first non-empty list builds the adapter, wires its ItemClick once
                        // and attaches it with a line divider in vertical layout. Later lists
                        // replace Items and call NotifyDataSetChanged to redraw the same adapter.
                        if (_companyNewsAdapter is null)
                        {
                            _companyNewsAdapter = new ArticlesAdapter(view.Context, companyNews, true);
                            _companyNewsAdapter.ItemClick += CompanyNewsAdapter_ItemClick;

                            _companyNewsRecyclerView.SetAdapter(_companyNewsAdapter, ItemDecorationType.Line, LinearLayoutOrientation.Vertical);
                        }
                        else
                        {
                            _companyNewsAdapter.Items = companyNews;
                            _companyNewsAdapter.NotifyDataSetChanged();
                        }
                    }),
            };

            return view;
        }

        /// <summary>
        /// Each += here is paired with a -= in OnStop. Add any new handler to both places, or it
        /// will either never detach or attach twice after a restart.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();

            _loginActionButton.Click += LoginActionButton_Click;
            _swipeRefreshLayout.Refresh += SwipeRefreshLayout_Refresh;

            _sliderView.ViewPager.PageScrollStateChanged += ViewPager_PageScrollStateChanged;

            _navigationButtonTopUp.Click += NavigationButtonTopUp_Click;

            _navigationButtonPlans.Click += NavigationButtonPlans_Click;

            _navigationButtonJoin.Click += NavigationButtonJoin_Click;

            _navigationButtonWhereToBuy.Click += NavigationButtonWhereToBuy_Click;

            _crimeaDisclosureIndicator.Click += CrimeaDisclosureIndicator_Click;
            _crimeaLandmarks.Click += CrimeaLandmarks_Click;
            _crimeaEvents.Click += CrimeaEvents_Click;
            _crimeaNews.Click += CrimeaNews_Click;

            _companyNewsDisclosureIndicator.Click += CompanyNewsDisclosureIndicator_Click;

            _socialIconVKontakte.Click += SocialIconVKontakte_Click;
            _socialIconFacebook.Click += SocialIconFacebook_Click;
            _socialIconInstagram.Click += SocialIconInstagram_Click;
            _socialIconYouTube.Click += SocialIconYouTube_Click;

            _locationSpinner.ItemSelected += LocationSpinner_ItemSelected;
        }

        public override void OnPause()
        {
            base.OnPause();

            // Hides the refresh indicator when the fragment pauses, so it does not stay visible on
            // return. It does not cancel a refresh that is still running.
            _swipeRefreshLayout.Refreshing = false;
            _swipeRefreshLayout.DestroyDrawingCache();
            _swipeRefreshLayout.ClearAnimation();
        }

        public override void OnStop()
        {
            base.OnStop();

            _loginActionButton.Click -= LoginActionButton_Click;

            _swipeRefreshLayout.Refresh -= SwipeRefreshLayout_Refresh;

            _sliderView.ViewPager.PageScrollStateChanged -= ViewPager_PageScrollStateChanged;

            _navigationButtonTopUp.Click -= NavigationButtonTopUp_Click;

            _navigationButtonPlans.Click -= NavigationButtonPlans_Click;

            _navigationButtonJoin.Click -= NavigationButtonJoin_Click;

            _navigationButtonWhereToBuy.Click -= NavigationButtonWhereToBuy_Click;

            _crimeaDisclosureIndicator.Click -= CrimeaDisclosureIndicator_Click;
            _crimeaLandmarks.Click -= CrimeaLandmarks_Click;
            _crimeaEvents.Click -= CrimeaEvents_Click;
            _crimeaNews.Click -= CrimeaNews_Click;

            _companyNewsDisclosureIndicator.Click -= CompanyNewsDisclosureIndicator_Click;

            _socialIconVKontakte.Click -= SocialIconVKontakte_Click;
            _socialIconFacebook.Click -= SocialIconFacebook_Click;
            _socialIconInstagram.Click -= SocialIconInstagram_Click;
            _socialIconYouTube.Click -= SocialIconYouTube_Click;

            _locationSpinner.ItemSelected -= LocationSpinner_ItemSelected;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The settings item opens AuthorizationFragment through Router, the same screen the
            // login button opens through Add.
            if (item.ItemId == Resource.Id.action_settings)
            {
                Router.Add<AuthorizationFragment>();

                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);
        }

        private void LoginActionButton_Click(object sender, EventArgs e)
        {
            Add<AuthorizationFragment>();
        }

        /// <summary>
        /// Pull-to-refresh reloads through the view model with the fragment's CancellationToken.
        /// The SubscribeOnRefresh subscription is wired to this same layout.
        /// </summary>
        private async void SwipeRefreshLayout_Refresh(object sender, EventArgs e)
        {
            await ViewModel.RefreshAsync(CancellationToken);
        }

        private void LocationSpinner_ItemSelected(object sender, EventArgs<Content<City>> e)
        {
            // A null selection is ignored. Otherwise the new city goes to the view model, and the
            // CurrentCity subscription can push it back to the spinner's selection.
            if (e.Value == null)
                return;

            ViewModel.CurrentCity = e.Value;
        }

        private void ViewPager_PageScrollStateChanged(object sender, ViewPager.PageScrollStateChangedEventArgs e)
        {
            // Pull-to-refresh is switched off while the banner slider is being dragged or is
            // settling, so a horizontal swipe does not start a vertical refresh. It switches back
            // on at idle, and stays on if a refresh is already showing.
            _swipeRefreshLayout.Enabled = _swipeRefreshLayout.Refreshing || e.State == ViewPager.ScrollStateIdle;
        }

        private void NavigationButtonTopUp_Click(object sender, EventArgs e)
        {
            Add<PaymentFragment>();
        }

        private void NavigationButtonPlans_Click(object sender, EventArgs e)
        {
            Add<GuestPlanListFragment>();
        }

        private void NavigationButtonJoin_Click(object sender, EventArgs e)
        {
            // Opens an external link rather than a fragment. The address comes from the view
            // model's LinkService for the HowToJoin type.
            Open(ViewModel.LinkService.Get(LinkType.HowToJoin));
        }

        private void NavigationButtonWhereToBuy_Click(object sender, EventArgs e)
        {
            Add<RetailStoresMapFragment>();
        }

        private void CrimeaDisclosureIndicator_Click(object sender, EventArgs e)
        {
            Add<AboutCrimeaFragment>();
        }

        private void CrimeaLandmarks_Click(object sender, EventArgs e)
        {
            Add<LandmarksFragment>();
        }

        private void CrimeaEvents_Click(object sender, EventArgs e)
        {
            Add<EventsFragment>();
        }

        private void CrimeaNews_Click(object sender, EventArgs e)
        {
            Add<RegionalNewsFragment>();
        }

        private void CompanyNewsDisclosureIndicator_Click(object sender, EventArgs e)
        {
            Add<CompanyNewsFragment>();
        }

        private void CompanyNewsAdapter_ItemClick(object sender, EventArgs<long> e)
        {
            // Opens the tapped article. The adapter's item value is passed as the "id" long
            // argument, and the screen title comes from the news label resource.
            Router.Add(new NewsArticleFragment<CompanyNewsArticleViewModel>(Resource.String.label_news)
            {
                Arguments = new BundleBuilder().PutLong("id", e.Value)
            });
        }

        private void SocialIconVKontakte_Click(object sender, EventArgs e)
        {
            // Each social icon opens the link LinkService returns for its matching LinkType.
            Open(ViewModel.LinkService.Get(LinkType.VK));
        }

        private void SocialIconFacebook_Click(object sender, EventArgs e)
        {
            Open(ViewModel.LinkService.Get(LinkType.Facebook));
        }

        private void SocialIconInstagram_Click(object sender, EventArgs e)
        {
            Open(ViewModel.LinkService.Get(LinkType.Instagram));
        }

        private void SocialIconYouTube_Click(object sender, EventArgs e)
        {
            Open(ViewModel.LinkService.Get(LinkType.YouTube));
        }
    }
}
