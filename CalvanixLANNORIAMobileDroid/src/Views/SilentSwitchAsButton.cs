/*
 * Button that stands in for a toggle switch: it keeps a Checked flag and shows the off text when
 * checked and the on text when not. A tap does not change Checked. Instead it raises the class's
 * own Click event carrying the requested state, !Checked, and the caller applies the result
 * through SetSilently.
 */
using Android.Content;
using Android.Util;
using AndroidX.AppCompat.Widget;
using System;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.Interfaces;

namespace Calvanix.LANNORIA.Mobile.Droid.Views
{
    public class SilentSwitchAsButton : AppCompatButton, ISilentSwitch
    {
        public bool Checked { get; set; }
        /// <summary>
        /// This Click hides the base button's Click, which every constructor subscribes to
        /// Button_Click.
        /// </summary>
        public event EventHandler<EventArgs<bool>> Click;

        private bool _fireOnClick = true;

        public string TextButtonForOn { get; set; } = "Подключить";
        public string TextButtonForOff { get; set; } = "Отключить";

        public SilentSwitchAsButton(Context context) : base(context)
        {
            base.Click += (Button_Click);
        }

        public SilentSwitchAsButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            base.Click += (Button_Click);
        }

        public SilentSwitchAsButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            base.Click += (Button_Click);
        }

        public void SetSilently(bool @checked)
        {
            // The flag is false only while ChangeChecked runs, so any tap handled in that span
            // raises no Click.
            _fireOnClick = false;

            ChangeChecked(@checked);

            _fireOnClick = true;
        }

        private void ChangeChecked(bool @checked)
        {
            Checked = @checked;
            Text = Checked ? TextButtonForOff : TextButtonForOn;
        }

        private void Button_Click(object sender, EventArgs e)
        {
            if (_fireOnClick == true)
            {
                Click?.Invoke(sender, new EventArgs<bool> { Value = !Checked });
            }
        }
    }
}
