/*
 * Fluent builder that collects text, duration and an optional action, then shows a Material
 * Snackbar inside the current activity's rootContainer. The activity is captured when the builder
 * is created, and both SetText with a resource id and Show use that activity. When the activity
 * implements IRoutableActivity, the shown snackbar is also stored on its router.
 */
using System;
using Android.App;
using Android.Content;
using Android.Widget;
using Google.Android.Material.Snackbar;
using Plugin.CurrentActivity;

namespace Calvanix.LANNORIA.Mobile.Droid.Helpers
{
    public class SnackbarBuilder
    {
        public SnackbarBuilder SetText(int resourceId)
        {
            _text = _activity.GetString(resourceId);
            return this;
        }
        
        public SnackbarBuilder SetText(string text)
        {
            _text = text;
            return this;
        }

        /// <summary>
        /// The default of 0 is Snackbar.LengthLong.
        /// </summary>
        public SnackbarBuilder SetDuration(int duration)
        {
            _duration = duration;
            return this;
        }

        public SnackbarBuilder SetAction(string actionText, Action action)
        {
            _actionText = actionText;
            _action = action;
            return this;
        }

        /// <summary>
        /// Returns null without showing anything when the activity has no rootContainer
        /// FrameLayout. A custom action runs and then dismisses. With no action, an indefinite
        /// snackbar gets a close button so that the user can still dismiss it.
        /// </summary>
        public Snackbar Show()
        {
            var view = _activity.FindViewById<FrameLayout>(Resource.Id.rootContainer);
            if (view is null)
            {
                return null;
            }
            
            var snackBar = Snackbar.Make(view, _text, _duration);

            if (_action is not null)
            {
                snackBar.SetAction(_actionText, (view) =>
                {
                    _action();
                    snackBar.Dismiss();
                });
            }
            else if (_duration == Snackbar.LengthIndefinite)
            {
                snackBar.SetAction(Resource.String.message_close, (view) =>
                {
                    snackBar.Dismiss();
                });
            }

            if (_activity is IRoutableActivity routableActivity)
            {
                routableActivity.Router.Snackbar = snackBar;
            }
            
            snackBar.Show();
            return snackBar;
        }

        /// <summary>
        /// Read once, when the builder is constructed.
        /// </summary>
        private readonly Activity _activity = CrossCurrentActivity.Current.Activity;
        private string _text = "";
        private int _duration;
        private string _actionText;
        private Action _action;
    }
}
