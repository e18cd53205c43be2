using Android.Content;

namespace Calvanix.LANNORIA.Mobile.Droid.Helpers
{
    /// <summary>
    /// Dialog button listener that closes the current screen by popping the router's back stack.
    /// </summary>
    public class PopbackOnClickListener : Java.Lang.Object, IDialogInterfaceOnClickListener
    {
        private readonly Router _router;

        public PopbackOnClickListener(Router router)
        {
            _router = router;
        }

        public void OnClick(IDialogInterface dialog, int which)
        {
            _router.SupportFragmentManager.PopBackStack();
        }
    }
}
