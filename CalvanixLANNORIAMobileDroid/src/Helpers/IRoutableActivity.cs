/*
 * Lets an activity or a fragment expose a settable Router. SliderAdapter reads it from its context
 * through the activity interface to open banner links.
 */
using Android.OS;
using Calvanix.LANNORIA.Mobile.Extensions;
using AndroidX.Fragment.App;
using Calvanix.LANNORIA.Mobile.Models;
using Calvanix.LANNORIA.Mobile.Helpers;
using Calvanix.LANNORIA.Mobile.Interfaces;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;
using Calvanix.LANNORIA.Mobile.Droid.Extensions;

namespace Calvanix.LANNORIA.Mobile.Droid.Helpers
{
    public interface IRoutableActivity
    {
        Router Router { get; set; }
    }

    public interface IRoutableFragment
    {
        Router Router { get; set; }
    }
}
