/*
 * Shows the details of one service, leaving the action button, its click handling and the reload
 * to subclasses. OnCreate looks the service up in the view model's loaded list, by id or by
 * external id when id is 0, and calls RefreshAsync only when no complete entry is found there.
 * OnCreateView binds the layout's views to fields and subscribes to the view model's Service, so
 * every new value goes through SetService, which fills or hides each section. Click handlers are
 * attached in OnStart and removed in OnStop, and rely on the fields set in OnCreateView.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.View;
using AndroidX.RecyclerView.Widget;
using ReactiveUI;
using Calvanix.LANNORIA.Mobile.Droid.Adapters;
using Calvanix.LANNORIA.Mobile.Droid.Extensions;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.Droid.Views;
using Calvanix.LANNORIA.Mobile.Exceptions;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Interfaces;
using Calvanix.LANNORIA.Mobile.Models;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;
using Calvanix.LANNORIA.Mobile.ViewModels;
using static Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService.Service;
using Object = Java.Lang.Object;

namespace Calvanix.LANNORIA.Mobile.Droid.Fragments
{
    public abstract class ServiceFragment<T> : RoutableFragment<T>
        where T : BaseViewModel, IServiceViewModel, new()
    {
        /// <summary>
        /// Set from the cached service in OnCreate, before any await, so it is already known when
        /// OnCreateView builds the action bar; stays null when no list is loaded or no entry
        /// matches.
        /// </summary>
        protected string _categoryId;
        protected LinearLayout _serviceLayout;
        protected TextView _headerTextView;
        protected TextView _subheaderTextView;
        protected RecyclerView _keyFeaturesRecyclerView;
        protected WebView _descriptionWebView;
        protected RecyclerView _featuresRecyclerView;
        /// <summary>
        /// Holds the site link, the guest caption and the button; SetService shows it only while at
        /// least one of its children is visible.
        /// </summary>
        protected LinearLayout _bottomLayout;
        protected View _siteUrlView;
        protected TextView _guestCaptionView;
        protected AppCompatButton _button;

        public override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // A missing argument reads as 0, and an id of 0 switches the lookup to the external
            // id.
            var serviceId = Arguments.GetLong("id");
            var serviceExternalId = Arguments.GetLong("externalId");
            if (ViewModel.AllServices.ArePresent())
            {
                // For example, id 0 and external id 42 pick the first entry whose ExternalId is
                // 42; id 7 picks the entry whose Id is 7, whatever the external id.
                var cachedService = serviceId == 0
                    ? ViewModel.AllServices.FirstOrDefault(x => x.ExternalId == serviceExternalId)
                    : ViewModel.AllServices.FirstOrDefault(x => x.Id == serviceId);

                _categoryId = cachedService?.Metadata?.Category;

                // A complete cached entry is used as is and skips the reload; an incomplete one
                // still yields its category above but falls through to RefreshAsync.
                if (cachedService.IsComplete())
                {
                    ViewModel.Service = cachedService;
                    return;
                }
            }

            // OnCreate returns at the first await inside the reload, so the view can be created
            // before the service arrives; the Service subscription then shows it once the view
            // model sets it.
            await RefreshAsync();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.service, container, false);

            SetSupportActionBar(view, _categoryId);

            var refreshView = view.FindViewById<View>(Resource.Id.refreshView);
            // The retry action calls the subclass's RefreshAsync again.
            var exceptionView = view.FindViewById<RecoverableExceptionView>(Resource.Id.exceptionView)
                .WithAsyncRetryAction(RefreshAsync);
            _serviceLayout = view.FindViewById<LinearLayout>(Resource.Id.serviceLayout);
            {
                _headerTextView = _serviceLayout.FindViewById<TextView>(Resource.Id.headerText);
                _subheaderTextView = _serviceLayout.FindViewById<TextView>(Resource.Id.subheaderText);
                _keyFeaturesRecyclerView = _serviceLayout.FindViewById<RecyclerView>(Resource.Id.serviceKeyFeatures);
                _descriptionWebView = _serviceLayout.FindViewById<WebView>(Resource.Id.serviceDescription);
                _featuresRecyclerView = _serviceLayout.FindViewById<RecyclerView>(Resource.Id.serviceFeatures);
                _bottomLayout = _serviceLayout.FindViewById<LinearLayout>(Resource.Id.serviceBottomLayout);
                {
                    _siteUrlView = _bottomLayout.FindViewById<View>(Resource.Id.siteUrl);
                    _guestCaptionView = _bottomLayout.FindViewById<TextView>(Resource.Id.guestCaption);
                    _button = _bottomLayout.FindViewById<AppCompatButton>(Resource.Id.button);
                }
            }

            // Turns off nested scrolling on the features list so it moves with the surrounding
            // layout instead of scrolling on its own.
            ViewCompat.SetNestedScrollingEnabled(_featuresRecyclerView, false);

            // WhenAnyValue emits the current value at once, so a service taken from the cache in
            // OnCreate is shown as soon as the view exists, and a null value hides the whole
            // layout.
            Subscriptions = new List<IDisposable>
            {
                ViewModel
                    .WhenAnyValue(vm => vm.Service)
                    .Subscribe(currentService => SetService(currentService)),
                ViewModel.SubscribeOnRefresh(refreshView),
                ViewModel.SubscribeOnExceptionThrown(exceptionView, () => _serviceLayout.Visibility)
            };

            return view;
        }

        public override void OnStart()
        {
            base.OnStart();
            // Each OnStart adds the handlers once and each OnStop removes them, so repeated start
            // and stop cycles leave one handler per view.
            _siteUrlView.Click += SiteUrlView_Click;
            _button.Click += Button_Click;
        }

        public override void OnStop()
        {
            base.OnStop();
            _siteUrlView.Click -= SiteUrlView_Click;
            _button.Click -= Button_Click;
        }

        private void SiteUrlView_Click(object sender, EventArgs e)
        {
            // Passes null when there is no service or metadata; the link view is visible only when
            // SiteUrl is present.
            Open(ViewModel.Service?.Metadata?.SiteUrl);
        }

        private void SetService(Models.MiddleApi.Shared.Content<Models.MiddleApi.ContentService.Service> service)
        {
            // With no service the whole layout is hidden, and the sections keep whatever they
            // showed before.
            if (service == null)
            {
                _serviceLayout.Visibility = ViewStates.Gone;
                return;
            }

            // Options show the title through a formatted string resource; plain services show the
            // title alone.
            _headerTextView.Text = service.Metadata.Option
                ? Activity.GetString(Resource.String.service_is_option, service.Title)
                : service.Title;

            if (service.Metadata.ShortDescription.IsPresent())
            {
                _subheaderTextView.Text = service.Metadata.ShortDescription;
                _subheaderTextView.Visibility = ViewStates.Visible;
            }
            else
            {
                _subheaderTextView.Visibility = ViewStates.Gone;
            }

            // Each section either gets new content and becomes visible or is hidden, so nothing
            // from a previously shown service stays on screen.
            if (service.Metadata.KeyFeatures.ArePresent())
            {
                _keyFeaturesRecyclerView.SetAdapter(new KeyFeaturesAdapter(Context, service.Metadata.KeyFeatures),
                    ItemDecorationType.None, LinearLayoutOrientation.Vertical);
                _keyFeaturesRecyclerView.Visibility = ViewStates.Visible;
            }
            else
            {
                _keyFeaturesRecyclerView.Visibility = ViewStates.Gone;
            }

            // A new client is created on every call, and the web view becomes visible only when
            // that client raises Rendered, not when Render is called.
            if (service.Description.IsPresent())
            {
                void SetVisible(object s, EventArgs e) => _descriptionWebView.Visibility = ViewStates.Visible;

                var interceptingWebViewClient = new InterceptingWebViewClient();
                interceptingWebViewClient.Rendered += SetVisible;
                _descriptionWebView.UseDefaultSettings(interceptingWebViewClient, false);
                _descriptionWebView.Render(service.Description);
            }
            else
            {
                _descriptionWebView.Visibility = ViewStates.Gone;
            }

            if (service.Metadata.Features.ArePresent())
            {
                _featuresRecyclerView.SetAdapter(new FeaturesAdapter(Context, service.Metadata.Features),
                    ItemDecorationType.Line, LinearLayoutOrientation.Vertical);
                _featuresRecyclerView.Visibility = ViewStates.Visible;
            }
            else
            {
                _featuresRecyclerView.Visibility = ViewStates.Gone;
            }

            if (service.Metadata.SiteUrl.IsPresent())
            {
                _siteUrlView.Visibility = ViewStates.Visible;
            }
            else
            {
                _siteUrlView.Visibility = ViewStates.Gone;
            }

            // Must run before the check below, because the button is one of the children whose
            // visibility decides whether the bottom layout is shown.
            SetButtonAppearance();
            // For example, with no site URL, the guest caption gone and the button hidden, no
            // child is visible and the bottom layout is hidden; the guest caption's visibility is
            // not set here, so its current state counts.
            _bottomLayout.Visibility = _bottomLayout.Children().Any(x => x.Visibility == ViewStates.Visible)
                ? ViewStates.Visible
                : ViewStates.Gone;

            _serviceLayout.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Handles the button's click; attached only while the fragment is started.
        /// </summary>
        protected abstract void Button_Click(object sender, EventArgs e);

        /// <summary>
        /// Called from OnCreate when no complete cached entry exists, and from the exception view's
        /// retry action.
        /// </summary>
        protected abstract Task RefreshAsync();

        /// <summary>
        /// Sets the button's text, enabled state and visibility from ViewModel.Service; it runs
        /// only from SetService, after the null check, so the service is non-null there.
        /// </summary>
        protected abstract void SetButtonAppearance();
    }
}
