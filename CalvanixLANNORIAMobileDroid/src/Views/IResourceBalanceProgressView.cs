/*
 * Contract for a view that takes a whole Content<ResourceBalance> through Set, so callers need not
 * know its layout.
 */
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.AccountService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;
using View = Android.Views.View;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Droid.Extensions;

namespace Calvanix.LANNORIA.Mobile.Droid.Views
{
    public interface IResourceBalanceProgressView
    {
        void Set(Content<ResourceBalance> resourceBalance);
    }
}
