/*
 * Map screen model for Store markers, loaded from the "offices" content path.
 */
using ReactiveUI;

using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;

namespace Calvanix.LANNORIA.Mobile.ViewModels
{
    public class StoresViewModel : MapViewModel<Store>
    {
        public StoresViewModel() : base("offices")
        { }
    }
}
