/*
 * Builds alert dialogs on the current activity in two ways. The instance API wraps an
 * AlertDialog.Builder in a fluent chain: set a title, message, buttons, items or a view, then call
 * Show or Create. That dialog belongs to the activity that was current when the DialogBuilder was
 * constructed. The static helpers instead inflate a custom layout with up to two buttons, hide
 * every part left empty, and show the dialog at once. Dialogs from both paths are non-cancelable,
 * so they close only through their buttons, items or code.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using Plugin.CurrentActivity;

namespace Calvanix.LANNORIA.Mobile.Droid.Helpers
{
    public class DialogBuilder
    {
        /// <summary>
        /// Captured once in the constructor; button texts given as resource ids are resolved
        /// against this context.
        /// </summary>
        private readonly Context _context;
        private readonly AlertDialog.Builder _builder;

        public DialogBuilder()
        {
            _context = CrossCurrentActivity.Current.Activity;
            // SetCancelable(false) keeps back presses and outside taps from closing the dialog.
            _builder = new AlertDialog.Builder(_context, Resource.Style.AlertDialogStyle)
                .SetCancelable(false);
        }

        public DialogBuilder SetTitle(int resourceId)
        {
            _builder.SetTitle(resourceId);
            return this;
        }

        public DialogBuilder SetTitle(string title)
        {
            _builder.SetTitle(title);
            return this;
        }

        public DialogBuilder SetMessage(int resourceId)
        {
            _builder.SetMessage(resourceId);
            return this;
        }

        public DialogBuilder SetMessage(string message)
        {
            _builder.SetMessage(message);
            return this;
        }

        /// <summary>
        /// Adds an OK button with no action, so pressing it only closes the dialog.
        /// </summary>
        public DialogBuilder EnablePositiveButton()
        {
            return SetPositiveButton((Action)null);
        }

        public DialogBuilder SetPositiveButton(Action action)
        {
            return SetPositiveButton(Resource.String.ok, action);
        }

        public DialogBuilder SetPositiveButton(int resourceId, Action action)
        {
            return SetPositiveButton(_context.GetString(resourceId), action);
        }

        /// <summary>
        /// The null check lets callers pass no action, as EnablePositiveButton does.
        /// </summary>
        public DialogBuilder SetPositiveButton(string text, Action action)
        {
            _builder.SetPositiveButton(text, (sender, e) =>
            {
                action?.Invoke();
            });

            return this;
        }

        public DialogBuilder SetPositiveButton(Func<Task> task)
        {
            return SetPositiveButton(Resource.String.ok, task);
        }

        public DialogBuilder SetPositiveButton(int resourceId, Func<Task> task)
        {
            return SetPositiveButton(_context.GetString(resourceId), task);
        }

        public DialogBuilder SetPositiveButton(string text, Func<Task> task)
        {
            // The async handler returns at the task's first incomplete await, so the button click
            // does not wait for the task to finish.
            _builder.SetPositiveButton(text, async (sender, e) =>
            {
                await (task?.Invoke() ?? Task.CompletedTask);
            });

            return this;
        }

        /// <summary>
        /// The empty handler makes Cancel a button that only closes the dialog.
        /// </summary>
        public DialogBuilder EnableNegativeButton()
        {
            void HandleDialogClick(object sender, DialogClickEventArgs e)
            {
            }

            _builder.SetNegativeButton(Resource.String.cancel, HandleDialogClick);
            return this;
        }

        public DialogBuilder SetNegativeButton(Action action)
        {
            _builder.SetNegativeButton(Resource.String.cancel, (sender, e) =>
            {
                action?.Invoke();
            });

            return this;
        }

        /// <summary>
        /// Same as EnableNegativeButton, but with caller-supplied text instead of the cancel
        /// resource.
        /// </summary>
        public DialogBuilder SetNegativeButton(string str)
        {
            void HandleDialogClick(object sender, DialogClickEventArgs e)
            {
            }

            _builder.SetNegativeButton(str, HandleDialogClick);
            return this;
        }

        public DialogBuilder SetSingleChoiceItems(string[] items, int checkedItem, Action<int> action)
        {
            // Choosing an item passes its index to the action and then dismisses the dialog, since
            // tapping a single-choice item does not close it by itself.
            _builder.SetSingleChoiceItems(items, checkedItem, (sender, e) =>
            {
                action?.Invoke(e.Which);

                ((AlertDialog) sender).Dismiss();
            });

            return this;
        }

        /// <summary>
        /// Builds the dialog from the settings made so far and shows it.
        /// </summary>
        public AlertDialog Show()
        {
            return _builder.Show();
        }

        public DialogBuilder SetView(View view)
        {
            _builder.SetView(view);

            return this;

        }

        /// <summary>
        /// Builds without showing, for callers that adjust or show the dialog themselves.
        /// </summary>
        public AlertDialog Create()
        {
            return _builder.Create();
        }

        /// <summary>
        /// Each text that is null or empty hides its view, so a dialog can have no title, no
        /// message or only one button. If a button gets both a handler and the close flag, the
        /// handler runs first and the dismissal second, because event handlers run in the order
        /// they were added.
        /// </summary>
        static void ShowDialogCustom(string title, string message,
                string btn1Name, EventHandler clickBtn1Handler, bool isBtn1Close,
                string btn2Name, EventHandler clickBtn2Handler, bool isBtn2Close)
        {
            var activity = CrossCurrentActivity.Current.Activity;
            var builder = new AlertDialog.Builder(activity, Resource.Style.AlertDialogStyle)
                .SetCancelable(false);

            var inflater = LayoutInflater.From(activity);
            var view = inflater.Inflate(Resource.Layout.custom_dialog, null);

            var tvTitle = view.FindViewById<TextView>(Resource.Id.tv_dialog_title);
            if (String.IsNullOrEmpty(title))
                tvTitle.Visibility = ViewStates.Gone;
            else
            {
                tvTitle.Visibility = ViewStates.Visible;
                tvTitle.Text = title;
            }

            var tvMessage = view.FindViewById<TextView>(Resource.Id.tv_dialog_message);
            if (String.IsNullOrEmpty(message))
                tvMessage.Visibility = ViewStates.Gone;
            else
            {
                tvMessage.Visibility = ViewStates.Visible;
                tvMessage.Text = message;
            }

            var btn1 = view.FindViewById<AppCompatButton>(Resource.Id.btn_dialog_1);
            if (String.IsNullOrEmpty(btn1Name))
                btn1.Visibility = ViewStates.Gone;
            else
            {
                btn1.Visibility = ViewStates.Visible;
                btn1.Text = btn1Name;
            }

            Mobile.Helpers.LogHelper.D("DEBUG_CALRIVIK", "btn1.Text = " + btn1.Text);

            var btn2 = view.FindViewById<AppCompatButton>(Resource.Id.btn_dialog_2);
            if (String.IsNullOrEmpty(btn2Name))
                btn2.Visibility = ViewStates.Gone;
            else
            {
                btn2.Visibility = ViewStates.Visible;
                btn2.Text = btn2Name;
            }

            Mobile.Helpers.LogHelper.D("DEBUG_CALRIVIK", "btn2.Text = " + btn2.Text);

            builder.SetView(view);
            // Created before the click handlers are attached because the dismiss lambdas capture
            // this dialog.
            var dialog = builder.Create();

            if (clickBtn1Handler != null)
                btn1.Click += clickBtn1Handler;
            // A button whose close flag is false leaves the dialog open after its handler runs.
            if (isBtn1Close)
                btn1.Click += (senderAlert, args) =>
                {
                    dialog?.Dismiss();
                };

            if (clickBtn2Handler != null)
                btn2.Click += clickBtn2Handler;
            if (isBtn2Close)
                btn2.Click += (senderAlert, args) =>
                {
                    dialog?.Dismiss();
                };

            dialog.Show();

        }

        public static void ShowDialogOneButtonOK(string title, string message,
            string btnName = null, EventHandler clickHandler = null)
        {
            // The single button is labelled "OK" when no name is given and always closes the
            // dialog; the second button is hidden.
            ShowDialogCustom(title, message, String.IsNullOrEmpty(btnName) ? "OK" : btnName, clickHandler, true, null, null, false);
        }

        public static void ShowDialogOneButtonsWithCancel(string title, string message,
            string btn1Name, EventHandler clickBtn1Handler, bool isBtn1Close = false, string btn2Name = null, EventHandler clickBtn2Handler = null)
        {
            // The second button falls back to the cancel string and always closes the dialog,
            // while the first closes only when isBtn1Close is true. The cancel text is read
            // through the application context, not the current activity.
            ShowDialogCustom(title, message,
                btn1Name, clickBtn1Handler, isBtn1Close,
                String.IsNullOrEmpty(btn2Name) ? Android.App.Application.Context.GetString(Resource.String.cancel) : btn2Name, clickBtn2Handler, true);

        }

    }

}
