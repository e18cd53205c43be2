/*
 * Static helpers acting on the current activity: closing the keyboard for the focused view and
 * showing a loading dialog.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Plugin.Connectivity;
using Plugin.CurrentActivity;

namespace Calvanix.LANNORIA.Mobile.Droid.Helpers
{
    public class AndroidUtilities
    {
        public static void HideSoftInput()
        {
            var view = CrossCurrentActivity.Current.Activity.CurrentFocus;

            // Returns quietly when nothing has focus, the view has no context, the input-method
            // service is unavailable, or the keyboard manager is not active.
            if (!(view?.Context?.GetSystemService(Context.InputMethodService) is Android.Views.InputMethods.InputMethodManager imm) || !imm.IsActive)
                return;

            imm.HideSoftInputFromWindow(view.WindowToken, 0);
        }

        public static ProgressDialog ShowProgressDialog()
        {
            Context context = CrossCurrentActivity.Current.Activity;

            string message = context.GetString(Resource.String.Loading);

            // The dialog has an empty title and an indeterminate spinner, and the caller keeps the
            // returned dialog to dismiss it.
            return ProgressDialog.Show(context, "", message, true);
        }
    }
}
