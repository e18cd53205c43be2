/*
 * Shows a single service to a guest and sends any activation attempt to sign-in. RefreshAsync
 * loads the service using the id and externalId stored in the fragment's arguments.
 * SetButtonAppearance shows the activate button and the guest caption only when the service is
 * activatable. A click on that button opens AuthorizationFragment with a redirectRoute that points
 * back to this same service.
 */
using Android.Graphics;
using Android.OS;
using Android.Text.Method;
using Android.Widget;
using System;
using System.Threading.Tasks;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;
using Calvanix.LANNORIA.Mobile.ViewModels;

namespace Calvanix.LANNORIA.Mobile.Droid.Fragments
{
    public class GuestServiceFragment : ServiceFragment<GuestServiceViewModel>
    {
        protected override void Button_Click(object sender, EventArgs e)
        {
            ClickEventHandler.Run(() =>
            {
                var route = $"volnaapp://content/service/{ViewModel.Service.Id}?externalId={ViewModel.Service.ExternalId}";
                var arguments = new BundleBuilder().PutString("redirectRoute", route);
                Router.Add<AuthorizationFragment>(arguments);
            }, false, false);
        }

        protected override async Task RefreshAsync()
        {
            // GuestServicePreviewListFragment puts both keys when it opens this fragment. A
            // missing key reads as 0 from the Bundle.
            var id = Arguments.GetLong("id");
            var externalId = Arguments.GetLong("externalId");
            await ViewModel.RefreshAsync(id, externalId, CancellationToken);
        }

        protected override void SetButtonAppearance()
        {
            // Caption and button are shown or hidden together. Gone, unlike Invisible, also frees
            // their layout space.
            if (ViewModel.Service.Metadata.IsActivatable)
            {
                _guestCaptionView.Visibility = Android.Views.ViewStates.Visible;
                _button.SetText(Resource.String.service_button_activate);
                _button.Visibility = Android.Views.ViewStates.Visible;
            }
            else
            {
                _guestCaptionView.Visibility = Android.Views.ViewStates.Gone;
                _button.Visibility = Android.Views.ViewStates.Gone;
            }
        }
    }
}
