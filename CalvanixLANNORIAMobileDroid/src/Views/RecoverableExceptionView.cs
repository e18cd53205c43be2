/*
 * Layout that shows an error message with an icon and, for known recoverable errors, a retry
 * button. The static constructor fetches string resources from the service locator and lists the
 * four warnings that allow a retry. Callers set one retry action, sync or async, and then call
 * SetMessage. The button shows only when an action is set and the message is one of those four
 * warnings. A tap hides the view and runs the action through ClickEventHandler.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Helpers;
using Calvanix.LANNORIA.Mobile.Interfaces;

namespace Calvanix.LANNORIA.Mobile.Droid.Views
{
    public class RecoverableExceptionView : LinearLayout
    {
        static RecoverableExceptionView()
        {
            _stringResources = ServiceLocator.Instance.Get<IStringResources>();
            _recoverableExceptionMessages = new[]
            {
                _stringResources.ErrorLoadingDataWarning,
                _stringResources.ErrorSendingDataWarning,
                _stringResources.NoInternetAccessWarning,
                _stringResources.GeneralServerErrorWarning
            };
        }
        
        public RecoverableExceptionView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            LayoutInflater.From(context).Inflate(Resource.Layout.view_recoverable_exception, this);
            _textView = this.FindViewById<TextView>(Resource.Id.recoverableExceptionMessage);
            _retryActionButton = this.FindViewById<AppCompatButton>(Resource.Id.recoverableExceptionRetryButton);
            _retryActionButton.Click += RetryButton_Click;
        }

        /// <summary>
        /// Each setter clears the other action, so at most one is held at a time, and passing null
        /// hides the button.
        /// </summary>
        public RecoverableExceptionView WithAsyncRetryAction(Func<Task> asyncAction)
        {
            _action = null;
            _asyncAction = asyncAction;
            _retryActionButton.Visibility = _asyncAction == null ? ViewStates.Gone : ViewStates.Visible;
            return this;
        }

        public RecoverableExceptionView WithRetryAction(Action action)
        {
            _asyncAction = null;
            _action = action;
            _retryActionButton.Visibility = _action == null ? ViewStates.Gone : ViewStates.Visible;
            return this;
        }

        /// <summary>
        /// Runs the retry action now, as a tap would but without the tap's double-click window.
        /// </summary>
        public void InvokeRetryAction()
        {
            // Only one of the two actions can be set, so at most one runs here; unlike the tap
            // path, the view is not hidden.
            _action?.Invoke();
            _asyncAction?.Invoke();
        }

        /// <summary>
        /// When IsMissing is true for the message, the whole view is hidden and nothing else
        /// changes. A drawable of 0 means the icon is chosen from the message: the no-internet
        /// warning gets the connection icon and any other message the general server icon.
        /// </summary>
        public void SetMessage(string message, int drawable = 0)
        {
            if (message.IsMissing())
            {
                Visibility = ViewStates.Gone;
                return;
            }
            
            if (drawable == 0)
            {
                drawable = GetDrawable(message);
            }
            _textView.SetCompoundDrawablesWithIntrinsicBounds(0, drawable, 0, 0);
            _textView.Text = message;
            _textView.Visibility = ViewStates.Visible;
            // Computed from the current actions, so callers must attach the action before
            // SetMessage for the button to appear.
            _retryActionButton.Visibility = GetButtonVisibility(message);
            Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Hides the view before running the action, so a retry that fails must call SetMessage
        /// again to show its error.
        /// </summary>
        private async void RetryButton_Click(object sender, EventArgs e)
        {
            if (_action != null)
            {
                ClickEventHandler.Run(() =>
                {
                    Visibility = ViewStates.Gone;
                    _action?.Invoke();
                }, false);
            }
            else if (_asyncAction != null)
            {
                await ClickEventHandler.RunAsync(
                    async () =>
                    {
                        Visibility = ViewStates.Gone;
                        await _asyncAction?.Invoke();
                    }, false);
            }
        }
        
        private int GetDrawable(string message) =>
            message == _stringResources.NoInternetAccessWarning
                ? Resource.Drawable.ic_error_connection
                : Resource.Drawable.ic_error_general_server;
        
        /// <summary>
        /// Gone when no action is set or the message is not one of the four recoverable warnings,
        /// since &amp;&amp; binds tighter than ||. For example, the no-internet warning with an
        /// action set gives Visible, and any other text gives Gone.
        /// </summary>
        private ViewStates GetButtonVisibility(string message) =>
            _action == null && _asyncAction == null || !_recoverableExceptionMessages.Contains(message)
                ? ViewStates.Gone
                : ViewStates.Visible;
        
        private TextView _textView;
        private AppCompatButton _retryActionButton;
        
        private Func<Task> _asyncAction;
        private Action _action;
        
        private static readonly IStringResources _stringResources;
        private static readonly string[] _recoverableExceptionMessages;
    }
}
