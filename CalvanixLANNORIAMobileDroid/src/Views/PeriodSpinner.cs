/*
 * Shows the selected month as a clickable caption and opens a period picker on tap. SetItems
 * supplies the available months and SetSelection stores the current one, shows it and makes the
 * view visible. A tap goes through ClickEventHandler.Run and pushes a PeriodFragment with the
 * selection, the items and the ItemSelected handlers through the hosting activity's router.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Calvanix.LANNORIA.Mobile.Droid.Fragments;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Models;

namespace Calvanix.LANNORIA.Mobile.Droid.Views
{
    public class PeriodSpinner : RelativeLayout
    {
        #region Private Fields



        private DateTime _selection;
        private List<DateTime> _items;

        #endregion

        #region Controls
        private LinearLayout _itemView;
        private TextView _itemTextView;

        #endregion

        #region Public Events

        public event EventHandler<EventArgs<DateTime>> ItemSelected;

        #endregion

        public PeriodSpinner(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            LayoutInflater.From(context).Inflate(Mobile.Resource.Layout.view_period_spinner, this);
            _itemView = FindViewById<LinearLayout>(Resource.Id.layoutPeriodSpinner);
            _itemTextView = FindViewById<TextView>(Resource.Id.textViewCaption);
            _itemView.Click += ItemView_Click;
        }

        public void SetItems(List<DateTime> items)
        {
            _items = items;
        }

        public void SetSelection(DateTime selection)
        {
            _selection = selection;
            // Uses the full month name and year in the current culture with the first letter
            // capitalized; the view becomes visible only once a selection is set.
            _itemTextView.Text = _selection.ToString("MMMM yyyy").CapitalizeFirstLetter();
            Visibility = ViewStates.Visible;
        }


        private void ItemView_Click(object sender, EventArgs e)
        {
            ClickEventHandler.Run(() =>
            {
                // A tap does nothing until SetItems has been called, or when the hosting context
                // is not an IRoutableActivity.
                if (_items == null)
                    return;

                if (!(Context is IRoutableActivity activity))
                    return;

                // ItemSelected is passed as its delegate value at the time of the tap, so handlers
                // subscribed later do not reach this fragment.
                activity.Router.Add(new PeriodFragment(_selection, _items, ItemSelected));
            });
        }



    }
}
