/*
 * Shows a list of cities in a RecyclerView, each row with its name and, when the weather data is
 * recent, air and sea temperatures, and highlights the row whose Id matches the given selection.
 * OnCreateViewHolder inflates a row, wraps it in a CityViewHolder and hooks a click that reports
 * the holder's current Id through ItemClick. OnBindViewHolder then fills the holder from Items at
 * that position. Because holders are reused, Bind sets every view's visibility, text colour and
 * selected state on each call.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using System;
using System.Collections.Generic;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;

namespace Calvanix.LANNORIA.Mobile.Droid.Adapters
{
    public class CitiesAdapter : RecyclerView.Adapter
    {
        public override int ItemCount => Items.Count;

        public Context Context { get; }
        public List<Content<City>> Items { get; }
        /// <summary>
        /// Its Id is compared with the Id of every bound item, so it has to be non-null for the
        /// adapter to bind any row.
        /// </summary>
        public Content<City> Selection { get; }

        public event EventHandler<EventArgs<long>> ItemClick;

        public CitiesAdapter(Context context, List<Content<City>> items, Content<City> selection)
        {
            Context = context;
            Items = items;
            Selection = selection;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // A row counts as selected when the Ids are equal, not when the objects are the same,
            // so a selection object loaded separately still matches.
            var item = Items[position];
            ((CityViewHolder) holder).Bind(item, item.Id == Selection.Id);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(Context).Inflate(Resource.Layout.content_city, parent, false);
            var viewHolder = new CityViewHolder(view);

            // The handler is attached once per created holder and reads viewHolder.Id only when
            // the click happens, so after recycling it reports the city most recently bound to
            // that row.
            view.Click += (sender, e) =>
            {
                ClickEventHandler.Run(() =>
                {
                    ItemClick?.Invoke(this, new EventArgs<long>
                    {
                        Value = viewHolder.Id
                    });
                });
            };

            return viewHolder;
        }

        private class CityViewHolder : RecyclerView.ViewHolder
        {
            private readonly TextView _cityNameTextView;
            private readonly TextView _airTemperatureTextView;
            private readonly TextView _waterTemperatureTextView;
            /// <summary>
            /// The three colours are resolved once per holder from resources, so each Bind only
            /// swaps them.
            /// </summary>
            private readonly Color _whiteTextColor;
            private readonly Color _darkTextColor;
            private readonly Color _primaryTextColor;

            public long Id { get; private set; }

            public CityViewHolder(View view)
                : base(view)
            {
                _cityNameTextView = view.FindViewById<TextView>(Resource.Id.cityNameTextView);
                _airTemperatureTextView = view.FindViewById<TextView>(Resource.Id.airTemperatureTextView);
                _waterTemperatureTextView = view.FindViewById<TextView>(Resource.Id.waterTemperatureTextView);
                _whiteTextColor = GetColor(Resource.Color.white);
                _darkTextColor = GetColor(Resource.Color.darkergray);
                _primaryTextColor = GetColor(Resource.Color.colorPrimary);
            }

            public void Bind(Content<City> item, bool isSelected)
            {
                // Stored for the click handler set up in OnCreateViewHolder, which sends it
                // through ItemClick.
                Id = item.Id;
                _cityNameTextView.Text = item.Title;

                // Weather older than 12 hours hides both temperatures. For example, an update 13
                // hours ago hides them, while one 2 hours ago shows the air temperature and shows
                // the water temperature only when Sea is true. Invisible, not Gone, keeps the row
                // layout the same size.
                if (DateTime.UtcNow - item.Metadata.WeatherUpdateTimestamp > TimeSpan.FromHours(12))
                {
                    _airTemperatureTextView.Visibility = ViewStates.Invisible;
                    _waterTemperatureTextView.Visibility = ViewStates.Invisible;
                }
                else
                {
                    _airTemperatureTextView.Visibility = ViewStates.Visible;
                    _waterTemperatureTextView.Visibility = item.Metadata.Sea ? ViewStates.Visible : ViewStates.Invisible;
                }

                // Text is written only for visible views, so a hidden view may still hold an
                // earlier city's value, but it is not shown.
                if (_airTemperatureTextView.Visibility == ViewStates.Visible)
                {
                    _airTemperatureTextView.Text = item.Metadata.AirTemperature.ToString(DoubleFormat.Temperature);
                }

                if (_waterTemperatureTextView.Visibility == ViewStates.Visible)
                {
                    _waterTemperatureTextView.Text = item.Metadata.WaterTemperature.ToString(DoubleFormat.Temperature);
                }

                // Both branches set Selected and the colours because a recycled holder may carry
                // the other state from its last item. Selected rows use white for all text; other
                // rows use dark gray for the name and the primary colour for the temperatures.
                if (isSelected)
                {
                    ItemView.Selected = true;
                    SetColors(_whiteTextColor, _whiteTextColor);
                }
                else
                {
                    ItemView.Selected = false;
                    SetColors(_darkTextColor, _primaryTextColor);
                }
            }

            private Color GetColor(int id)
            {
                return new Color(ContextCompat.GetColor(ItemView.Context, id));
            }

            private void SetColors(Color cityTextColor, Color temperatureTextColor)
            {
                _cityNameTextView.SetTextColor(cityTextColor);
                _airTemperatureTextView.SetTextColor(temperatureTextColor);
                _waterTemperatureTextView.SetTextColor(temperatureTextColor);
            }
        }
    }
}
