/*
 * Shows a user's services in two tabs: the user's own services and all services grouped by
 * category. Both tabs are bound to one view model. Refresh errors are routed to whichever area has
 * no data yet. Turning off a service's switch asks for confirmation and then deactivates it
 * through the view model. All reactive subscriptions go into Subscriptions, which OnCreateView
 * creates before the tab pages that add to it.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.ViewPager.Widget;
using Google.Android.Material.Snackbar;
using Google.Android.Material.Tabs;
using ProgressBar = Android.Widget.ProgressBar;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Disposables;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Calvanix.LANNORIA.Mobile.Droid.Adapters;
using Calvanix.LANNORIA.Mobile.Droid.Extensions;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.Droid.Views;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Interfaces;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;
using Calvanix.LANNORIA.Mobile.ViewModels;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;
using Service = Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService.Service;
using View = Android.Views.View;

namespace Calvanix.LANNORIA.Mobile.Droid.Fragments
{
	internal class UserServiceListFragment : RoutableFragment<UserServiceListViewModel>
	{
		private ServicePreviewListView _servicePreviewListView;
		private ServiceCategoryListView _serviceCategoryListView;

		/// <summary>
		/// Arguments must carry "username". The view model needs it before the first refresh starts
		/// here, and that refresh is not awaited by the framework.
		/// </summary>
		public override async void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			ViewModel.Username = Arguments.GetString("username");
			await RefreshAsync();
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.Fragment_UserServiceList, container, false);
			SetSupportActionBar(view);

			var refreshProgressBar = view.FindViewById<HorizontalProgressBar>(Resource.Id.refreshProgressBar);
			var exceptionView = view.FindViewById<RecoverableExceptionView>(Resource.Id.exceptionView).WithAsyncRetryAction(RefreshAsync);

			var viewPager = view.FindViewById<ViewPager>(Resource.Id.viewPager);
			var tabLayout = view.FindViewById<TabLayout>(Resource.Id.tabLayout);

			// Created before the pager adapter is set, because the tab view factories below append
			// their subscriptions to this list.
			Subscriptions = new List<IDisposable>
			{
				ViewModel.SubscribeOnRefresh(refreshProgressBar),
				ViewModel.WhenAnyValue(vm => vm.ExceptionThrown).Subscribe(exceptionThrown =>
				{
					// Errors are shown where data is missing. With no user services, the main
					// exception view shows the error. With user services but no categories, the
					// category tab shows it. When both are loaded, a long snackbar is shown.
					if (exceptionThrown.IsMissing()) return;

					if (ViewModel.UserServices == null)
						exceptionView.SetMessage(exceptionThrown);
					else if (ViewModel.AllServicesByCategory == null)
						_serviceCategoryListView?.ExceptionView?.SetMessage(exceptionThrown);
					else
						new SnackbarBuilder().SetText(exceptionThrown).SetDuration(Snackbar.LengthLong).Show();
				})
			};

			// Each tab's view is built by its CreateView delegate, which the tabs adapter calls
			// with an inflater and a container.
			viewPager.Adapter = new TabsAdapter(view.Context,
				new Tab
				{
					Title = Resource.String.page_userServices,
					CreateView = CreateUserServicesView
				},
				new Tab
				{
					Title = Resource.String.page_allServices,
					CreateView = CreateAllServicesView
				});
			tabLayout.SetupWithViewPager(viewPager);

			return view;
		}

		public View CreateUserServicesView(LayoutInflater inflater, ViewGroup container)
		{
			_servicePreviewListView = new ServicePreviewListView(Context);

			// Runs on the initial value and on every later change of UserServices. The handlers go
			// onto whatever adapter the list holds after Set.
			var subscription = ViewModel.WhenAnyValue(vm => vm.UserServices).Subscribe(userServices =>
			{
				_servicePreviewListView.Set(userServices);
				if (_servicePreviewListView.Adapter is { } adapter)
				{
					adapter.ItemClick += (sender, e) =>
					{
						Router.Add(
							new UserServiceFragment
							{
								Arguments = new BundleBuilder()
									.PutLong("id", e.Value.Id)
									.PutLong("externalId", e.Value.ExternalId),
								ViewModel = new UserServiceViewModel { InnerViewModel = ViewModel }
							});
					};

					adapter.SwitchCheckedChange += Adapter_SwitchCheckedChange;
				}
			});
			Subscriptions.Add(subscription);

			return _servicePreviewListView;
		}

		public View CreateAllServicesView(LayoutInflater inflater, ViewGroup container)
		{
			_serviceCategoryListView = new ServiceCategoryListView(Context);
			// The category tab's retry runs the same full refresh as the main exception view.
			_serviceCategoryListView.ExceptionView.WithAsyncRetryAction(RefreshAsync);

			var subscription = ViewModel.WhenAnyValue(x => x.AllServicesByCategory).Subscribe(allServicesByCategory =>
			{
				_serviceCategoryListView.Set(allServicesByCategory);
				if (_serviceCategoryListView.Adapter is { } adapter)
				{
					adapter.ItemClick += (sender, e) =>
					{
						Router.Add(
							new UserServicePreviewListFragment
							{
								Arguments = new BundleBuilder().PutString("categoryId", e.Value),
								ViewModel = ViewModel
							});
					};
				}
			});
			Subscriptions.Add(subscription);

			return _serviceCategoryListView;
		}

		private void Adapter_SwitchCheckedChange(object sender, EventArgs<Content<Service>, bool> e)
		{
			// The adapter must raise this event with an ISilentSwitch sender, or the cast throws.
			var @switch = (ISilentSwitch)sender;
			var service = e.Value1;

			new DialogBuilder()
				.SetTitle($"Отключить {(service.Metadata.Option ? "опцию" : "услугу")} «{service.Title}»?")
				.SetPositiveButton($"Отключить", async () => await DeactiateAsync(service, @switch))
				.SetNegativeButton(() => @switch.SetSilently(true))
				.Show();
		}

		private async Task RefreshAsync()
		{
			try
			{
				await ViewModel.RefreshAsync(CancellationToken);
			}
			catch
			{
				// Any refresh failure, not only authorization errors, restarts the activity with
				// this URI.
				Router.RestartActivity("volnaapp://content/services/0000");
			}
		}

		private async Task DeactiateAsync(Content<Service> service, ISilentSwitch @switch)
		{
			var progressDialog = AndroidUtilities.ShowProgressDialog();
			try
			{
				// Deactivation is keyed by the service's external id, not its internal id.
				await ViewModel.ToggleAsync(service.ExternalId, false);

				new DialogBuilder()
					.SetTitle(Resource.String.success_deactivate_service_title)
					.SetMessage(Resource.String.success_deactivate_service_message)
					.EnablePositiveButton()
					.Show();
			}
			catch (Exception e) when (e.IsUnauthorized())
			{
				// An unauthorized error restarts the activity instead of reverting the switch.
				Router.RestartActivity("volnaapp://content/services/0000");
			}
			catch
			{
				// Any other failure turns the switch back on silently, because the service is
				// still active.
				@switch.SetSilently(true);

				new DialogBuilder()
					.SetTitle(Resource.String.error_deactivate_service_message)
					.EnablePositiveButton()
					.Show();
			}
			finally
			{
				// Dismisses the progress dialog on success and on both failure paths.
				progressDialog.Dismiss();
			}
		}
	}
}
