/*
 * Map screen model for Terminal markers, loaded from the "terminals" content path. It is otherwise
 * identical to its base.
 */
using ReactiveUI;

using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;

namespace Calvanix.LANNORIA.Mobile.ViewModels
{
    public class TerminalsViewModel : MapViewModel<Terminal>
    {
        public TerminalsViewModel() : base("terminals")
        { }
    }
}
