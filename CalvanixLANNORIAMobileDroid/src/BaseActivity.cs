using Android.OS;
using AndroidX.AppCompat.App;

namespace Calvanix.LANNORIA.Mobile.Droid
{
    /// <summary>
    /// Activity shell whose content view is the layout named by LayoutResource, set in OnCreate so
    /// subclasses can look up their views right after base.OnCreate.
    /// </summary>
    public abstract class BaseActivity : AppCompatActivity
    {
        protected abstract int LayoutResource { get; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(LayoutResource);
        }
    }
}
