using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Calvanix.LANNORIA.Mobile.ViewModels;

namespace Calvanix.LANNORIA.Mobile.Droid.Extensions
{
    /// <summary>
    /// Progress dialogs shown around a view model's work.
    /// </summary>
    public static class ProgressDialogExtensions
    {
        /// <summary>
        /// Shows the dialog, runs the action on the activity's UI thread and dismisses the dialog
        /// when the action ends, whether it succeeds or throws; the action's exception is rethrown.
        /// </summary>
        public static Task RunOnUiThreadWithProgress(this Context context, ProgressDialog progressDialog, Func<Task> action)
        {
            var completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

            ((Activity)context).RunOnUiThread(async () =>
            {
                progressDialog.Show();
                try
                {
                    await action();
                    completion.SetResult(true);
                }
                catch (Exception e)
                {
                    completion.SetException(e);
                }
                finally
                {
                    progressDialog.SafeDismiss();
                }
            });

            return completion.Task;
        }

        /// <summary>
        /// Shows an indeterminate "loading" dialog on the activity; the caller dismisses it.
        /// </summary>
        public static ProgressDialog StartLoadingDialog(this BaseViewModel viewModel, Activity activity)
        {
            return ProgressDialog.Show(activity, "", activity.GetString(Resource.String.Loading), true);
        }

        /// <summary>
        /// Dismisses the dialog if it is there and still showing.
        /// </summary>
        public static void SafeDismiss(this ProgressDialog progressDialog)
        {
            if (progressDialog?.IsShowing == true)
            {
                progressDialog.Dismiss();
            }
        }
    }
}
