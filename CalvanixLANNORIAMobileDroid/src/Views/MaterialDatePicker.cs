using System;
using Android.App;
using Android.Content;
using Android.Util;
using Android.Widget;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;

namespace Calvanix.LANNORIA.Mobile.Droid.Views
{
    /// <summary>
    /// Date field: shows SelectedDate and, on a tap, a date picker starting at it; a picked date
    /// becomes SelectedDate and is raised as DateSelected.
    /// </summary>
    public class MaterialDatePicker : TextView
    {
        private DateTime _selectedDate = DateTime.Today;

        public event EventHandler<EventArgs<DateTime>> DateSelected;

        public MaterialDatePicker(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Click += DateView_Click;
        }

        /// <summary>
        /// Setting it shows the date but does not raise DateSelected.
        /// </summary>
        public DateTime SelectedDate
        {
            get => _selectedDate;
            set
            {
                _selectedDate = value;
                Text = value.ToString("dd.MM.yyyy");
            }
        }

        private void DateView_Click(object sender, EventArgs e)
        {
            ClickEventHandler.Run(() =>
            {
                // The dialog counts months from 0.
                new DatePickerDialog(Context, (s, args) =>
                {
                    SelectedDate = args.Date.Date;
                    DateSelected?.Invoke(this, new EventArgs<DateTime> { Value = SelectedDate });
                }, SelectedDate.Year, SelectedDate.Month - 1, SelectedDate.Day).Show();
            });
        }
    }
}
