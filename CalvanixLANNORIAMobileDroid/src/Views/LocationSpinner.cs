using System;
using System.Collections.Generic;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Calvanix.LANNORIA.Mobile.Droid.Fragments;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;

namespace Calvanix.LANNORIA.Mobile.Droid.Views
{
    /// <summary>
    /// Shows the selected city as a caption; a tap opens LocationFragment to pick from the list
    /// given to SetItems.
    /// </summary>
    public class LocationSpinner : RelativeLayout
    {
        private Content<City> _selection;
        private List<Content<City>> _items;

        private readonly TextView _itemTextView;

        public event EventHandler<EventArgs<Content<City>>> ItemSelected;

        public LocationSpinner(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            LayoutInflater.From(context).Inflate(Resource.Layout.view_period_spinner, this);
            _itemTextView = FindViewById<TextView>(Resource.Id.textViewCaption);
            FindViewById<LinearLayout>(Resource.Id.layoutPeriodSpinner).Click += ItemView_Click;
        }

        /// <summary>
        /// Clicks do nothing until this has been called with a list.
        /// </summary>
        public void SetItems(List<Content<City>> items)
        {
            _items = items;
        }

        public void SetSelection(Content<City> selection)
        {
            _selection = selection;
            _itemTextView.Text = selection?.Title;
        }

        private void ItemView_Click(object sender, EventArgs e)
        {
            ClickEventHandler.Run(() =>
            {
                if (_items == null || !(Context is IRoutableActivity activity))
                    return;

                // The handlers are read at the moment of the tap and handed to the fragment, which
                // calls them with the picked city and then goes back.
                activity.Router.Add(new LocationFragment(_selection, _items, ItemSelected));
            });
        }
    }
}
