using System;
using Android.Content;
using Android.Util;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using Calvanix.LANNORIA.Mobile.Interfaces;

namespace Calvanix.LANNORIA.Mobile.Droid.Views
{
    /// <summary>
    /// Switch whose CheckedChange reports the user's toggles only; SetSilently changes the state
    /// without raising it.
    /// </summary>
    public class SilentSwitch : SwitchCompat, ISilentSwitch
    {
        private bool _fireOnCheckedChange = true;

        /// <summary>
        /// The sender is this switch, so handlers can cast it to ISilentSwitch.
        /// </summary>
        public new event EventHandler<CompoundButton.CheckedChangeEventArgs> CheckedChange;

        public SilentSwitch(Context context) : base(context)
        {
            base.CheckedChange += Switch_CheckedChange;
        }

        public SilentSwitch(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            base.CheckedChange += Switch_CheckedChange;
        }

        public void SetSilently(bool @checked)
        {
            _fireOnCheckedChange = false;

            Checked = @checked;

            _fireOnCheckedChange = true;
        }

        private void Switch_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            if (_fireOnCheckedChange)
            {
                CheckedChange?.Invoke(this, e);
            }
        }
    }
}
