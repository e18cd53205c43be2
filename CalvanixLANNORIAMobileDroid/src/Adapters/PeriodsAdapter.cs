/*
 * Lists billing periods as month rows and highlights the one matching Selection. OnBindViewHolder
 * decides whether a row is selected by comparing year and month. The holder then switches the
 * row's selected state and text colour to match. Taps report the bound DateTime through ItemClick.
 * Selection has no setter, so it stays fixed for the adapter's lifetime.
 */
using System;
using System.Collections.Generic;
using AndroidX.RecyclerView.Widget;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using AndroidX.Core.Content;
using Android.Content;
using Calvanix.LANNORIA.Mobile.Extensions;

namespace Calvanix.LANNORIA.Mobile.Droid.Adapters
{
    public class PeriodsAdapter : RecyclerView.Adapter
    {
        public Context Context { get; }
        public List<DateTime> Items { get; }
        public DateTime Selection { get; }

        public event EventHandler<EventArgs<DateTime>> ItemClick;

        public override int ItemCount => Items.Count;

        public PeriodsAdapter(Context context, List<DateTime> items, DateTime selection)
        {
            Context = context;
            Items = items;
            Selection = selection;
        }

        private class PeriodViewHolder : RecyclerView.ViewHolder
        {
            private readonly TextView _periodNameTextView;
            /// <summary>
            /// Resolved once per holder in the constructor, through the item view's context, not on
            /// every bind.
            /// </summary>
            private readonly Color _whiteTextColor;
            private readonly Color _darkTextColor;
            private readonly Color _primaryTextColor;

            public DateTime Period { get; private set; }

            public PeriodViewHolder(View view) : base(view)
            {
                _periodNameTextView = view.FindViewById<TextView>(Resource.Id.periodName);

                _whiteTextColor = GetColor(Resource.Color.colorWhite);
                _darkTextColor = GetColor(Resource.Color.colorSecondaryText);
                _primaryTextColor = GetColor(Resource.Color.colorPrimaryText);
            }

            public void Bind(DateTime item, bool isSelected)
            {
                Period = item;
                // No culture is passed, so "MMMM yyyy" uses the current culture's full month name;
                // the result then goes through CapitalizeFirstLetter.
                _periodNameTextView.Text = item.ToString("MMMM yyyy").CapitalizeFirstLetter();

                // ItemView.Selected sets the row's selected view state, which state-based
                // drawables on the row follow. Both branches set it because holders are recycled.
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

            Color GetColor(int id)
            {
                return new Color(ContextCompat.GetColor(ItemView.Context, id));
            }

            void SetColors(Color periodTextColor, Color temperatureTextColor)
            {
                _periodNameTextView.SetTextColor(periodTextColor);
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var item = Items[position];
            // Day and time are ignored, so any DateTime within the selected month marks its row as
            // selected.
            var isChecked = item.Year == Selection.Year && item.Month == Selection.Month;

            var v = (PeriodViewHolder)holder;
            v.Bind(item, isChecked);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View view = LayoutInflater.From(Context).Inflate(Resource.Layout.listitem_period, parent, false);
            var viewHolder = new PeriodViewHolder(view);

            // Reports the DateTime stored on the holder at tap time, which belongs to the item
            // last bound to it.
            view.Click += (sender, e) => ClickEventHandler.Run(() =>
            {
                ItemClick?.Invoke(this, new EventArgs<DateTime>
                {
                    Value = viewHolder.Period
                });
            });

            return viewHolder;
        }
    }
}
