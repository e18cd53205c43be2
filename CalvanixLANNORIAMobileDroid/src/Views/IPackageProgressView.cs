/*
 * Contract for a view that is filled from a Package model in one call to Set, so callers need not
 * know its inner layout.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using Calvanix.LANNORIA.Mobile.Models;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.Droid.Extensions;
using static Android.Views.ViewGroup;

namespace Calvanix.LANNORIA.Mobile.Droid.Views
{
    public interface IPackageProgressView
    {
        void Set(Package package);
    }
}
