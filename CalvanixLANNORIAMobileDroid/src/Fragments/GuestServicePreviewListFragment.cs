/*
 * Lists service previews for a guest and turns taps into navigation. Once the base class supplies
 * the ServicesAdapter, both adapter events are subscribed. Tapping an item pushes a
 * GuestServiceFragment for that service. Tapping a disabled switch sends the guest to
 * AuthorizationFragment with a redirect back to the same service.
 */
using System;

using Android.OS;

using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;
using Calvanix.LANNORIA.Mobile.ViewModels;
using Calvanix.LANNORIA.Mobile.Droid.Adapters;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;

namespace Calvanix.LANNORIA.Mobile.Droid.Fragments
{
    public class GuestServicePreviewListFragment : ServicePreviewListFragment<GuestServiceListViewModel>
    {
        protected override void OnServiceListAdapterSet(ServicesAdapter adapter)
        {
            adapter.ItemClick += Adapter_ItemClick;
            adapter.DisabledSwitchClick += Adapter_DisabledSwitchClick;
        }

        private void Adapter_ItemClick(object sender, EventArgs<Content<Service>> e)
        {
            // GuestServiceFragment reads id and externalId back from these arguments in its
            // RefreshAsync. Its view model gets this list's ViewModel as InnerViewModel.
            Router.Add(new GuestServiceFragment()
            {
                Arguments = new BundleBuilder()
                    .PutLong("id", e.Value.Id)
                    .PutLong("externalId", e.Value.ExternalId),
                ViewModel = new GuestServiceViewModel { InnerViewModel = ViewModel }
            });
        }
        
        private void Adapter_DisabledSwitchClick(object sender, EventArgs<Content<Service>> e)
        {
            var route = $"volnaapp://content/service/{e.Value.Id}?externalId={ e.Value.ExternalId}";
            var arguments = new BundleBuilder().PutString("redirectRoute", route);
            Router.Add<AuthorizationFragment>(arguments);
        }
    }
}
