/*
 * Shows the guest's plans as a list backed by GuestPlanListViewModel. Loading starts in OnCreate,
 * before any view exists. OnCreateView then binds the view model's Plans to the list, its refresh
 * state to a progress view and its exceptions to an error view whose retry reruns the same
 * refresh. Tapping a plan pushes a GuestPlanFragment for that plan's id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ReactiveUI;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;
using Calvanix.LANNORIA.Mobile.ViewModels;
using Android.OS;
using Android.Views;
using Calvanix.LANNORIA.Mobile.Droid.Views;
using Calvanix.LANNORIA.Mobile.Droid.Extensions;
namespace Calvanix.LANNORIA.Mobile.Droid.Fragments
{
    public class GuestPlanListFragment : RoutableFragment<GuestPlanListViewModel>
    {
        public override async void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // OnCreate is async void, so the refresh may finish before or after OnCreateView runs.
            // WhenAnyValue emits the current Plans when subscribed, so either order ends with the
            // list filled.
            await RefreshAsync();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_guest_plan_list, container, attachToRoot: false);
            SetSupportActionBar(view, Resource.String.plans_name);

            var progress = view.FindViewById<View>(Resource.Id.guest_plan_list_progress);
            var exceptionView = view.FindViewById<RecoverableExceptionView>(Resource.Id.guest_plan_list_exception_view).WithAsyncRetryAction(RefreshAsync);
            var planListView = view.FindViewById<PlanListView>(Resource.Id.guest_plan_list_recycler_view);

            Subscriptions = new List<IDisposable>
            {
                ViewModel.WhenAnyValue(x => x.Plans).Subscribe(plans =>
                {
                    planListView.Set(plans);
                    // The tap handler is attached to whatever adapter the list holds after Set; if
                    // there is no adapter, taps are not wired.
                    if(planListView.Adapter != null)
                    {
                        planListView.Adapter.ItemClick += Adapter_ItemClick;
                    }
                }),
                ViewModel.SubscribeOnRefresh(progress),
                ViewModel.SubscribeOnExceptionThrown(exceptionView, () => planListView.Visibility)
            };

            return view;
        }

        private async Task RefreshAsync()
        {
            await ViewModel.RefreshAsync(CancellationToken);
        }

        private void Adapter_ItemClick(object sender, EventArgs<long> e)
        {
            // The tapped id is passed under "id", and the new view model's InnerViewModel is this
            // list's view model.
            Router.Add(new GuestPlanFragment
            {
                Arguments = new BundleBuilder().PutLong("id", e.Value),
                ViewModel = new GuestPlanViewModel { InnerViewModel = ViewModel }
            });
        }
    }
}
