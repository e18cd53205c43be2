/*
 * Fixed indexes for the map filters by terminal type and by store type. All is 0 in both, and
 * every value is set explicitly so the positions stay stable.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using Java.Lang;
using Object = Java.Lang.Object;
using Calvanix.LANNORIA.Mobile.Models;
using Calvanix.LANNORIA.Mobile.Droid.Extensions;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;

namespace Calvanix.LANNORIA.Mobile.Droid.Fragments
{
    public enum TerminalTypeIndex
    {
        All = 0,
        SurchargeFree = 1,
        Surcharge = 2
    }

    public enum StoreTypeIndex
    {
        All = 0,
        PartnerStore = 1,
        MiniStore = 2,
        Store = 3
    }
}
