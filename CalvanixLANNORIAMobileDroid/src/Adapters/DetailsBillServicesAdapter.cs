/*
 * Lists the individual charges of a bill, each row showing the service name, the charged sum as a
 * negative amount and, when a charge date exists, its time and possibly its date. Dates arrive as
 * strings in dtFormat and are parsed both in the holder and in CheckFirstDayRecord.
 * CheckFirstDayRecord lets only the first row of each calendar day show the date, so rows read as
 * day groups. Clicks report the bound service id through ItemClick.
 */
using System;
using System.Collections.Generic;
using AndroidX.RecyclerView.Widget;
using Android.Views;
using Android.Widget;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.AccountService;
using Android.Content;
using System.Globalization;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Helpers;

namespace Calvanix.LANNORIA.Mobile.Droid.Adapters
{
    internal class DetailsBillServicesAdapter : RecyclerView.Adapter
    {
        private static readonly string TAG = nameof(DetailsBillServicesAdapter);

        /// <summary>
        /// Exact pattern for DateCharge; DateTime.ParseExact throws FormatException on any
        /// non-empty string that does not match it.
        /// </summary>
        public static readonly string dtFormat = "yyyy-MM-dd H:mm:ss";

        public Context Context { get; }
        public List<DetailsService> Items { get; }

        public event EventHandler<EventArgs<long>> ItemClick;

        public override int ItemCount => Items.Count;

        public DetailsBillServicesAdapter(Context context, List<DetailsService> items)
        {
            Context = context;
            Items = items;
        }

        private class DetailsBillServiceViewHolder : RecyclerView.ViewHolder
        {
            private readonly TextView _nameView;
            private readonly TextView _sumView;
            private readonly TextView _dateView;
            private readonly TextView _timeView;

            public long Key;

            public DetailsBillServiceViewHolder(View view) : base(view)
            {
                _nameView = view.FindViewById<TextView>(Resource.Id.nameView);
                _sumView = view.FindViewById<TextView>(Resource.Id.sumView);
                _dateView = view.FindViewById<TextView>(Resource.Id.dateView);
                _timeView = view.FindViewById<TextView>(Resource.Id.timeView);
            }

            public void Bind(DetailsService service, bool isShowDate)
            {
                Key = service.IdService;

                _nameView.Text = service.NameService;
                // Prefixed with "- " and formatted with invariant separators, so a charge of 15
                // reads "- 15.00 ₽".
                _sumView.Text = "- " + service.SumCharge.ToString("N2", System.Globalization.CultureInfo.InvariantCulture) + " ₽";

                // With no date, both the date and time views are hidden, and CheckFirstDayRecord
                // also returns false for such rows.
                if (StringExtensions.IsMissing(service.DateCharge))
                {
                    _dateView.Visibility = ViewStates.Gone;
                    _timeView.Visibility = ViewStates.Gone;
                }
                else
                {
                    var dt = DateTime.ParseExact(service.DateCharge, dtFormat, System.Globalization.CultureInfo.InvariantCulture);
                    _dateView.Text = dt.ToString("dd.MM.yyyy");
                    _timeView.Text = dt.ToString("HH:mm");


                    // Dated rows always show the time. They show the date only when the caller
                    // says this is the first row of its day.
                    _dateView.Visibility = isShowDate ? ViewStates.Visible : ViewStates.Gone;
                    _timeView.Visibility = ViewStates.Visible;
                }
            }
        }


        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var v = (DetailsBillServiceViewHolder)holder;
            v.Bind(Items[position], CheckFirstDayRecord(position));
        }

        /// <summary>
        /// Returns true when position holds the first item in Items whose charge falls on the same
        /// calendar day. FindIndex scans from the start, skips undated items and parses each dated
        /// one, so each bind costs a pass over the earlier rows. Example: with items 0 and 1 on one
        /// day and item 2 on the next, positions 0 and 2 get true and position 1 gets false. If
        /// same-day charges are not next to each other in Items, a later run of that day shows no
        /// date.
        /// </summary>
        private bool CheckFirstDayRecord(int position)
        {
            LogHelper.D(TAG, $"position = {position} DateCharge = {Items[position].DateCharge}");

            if (Items[position].DateCharge.IsMissing())
            {
                return false;
            }

            DateTime curDt = DateTime.ParseExact(Items[position].DateCharge, dtFormat, System.Globalization.CultureInfo.InvariantCulture);

            LogHelper.D(TAG, $"curDt = {curDt}");

            var firstPos = Items.FindIndex(x =>
            {
                if (x.DateCharge.IsMissing())
                {
                    return false;
                }

                var dt = DateTime.ParseExact(x.DateCharge, dtFormat, System.Globalization.CultureInfo.InvariantCulture);
                LogHelper.D(TAG, $"dt = {dt}");

                // Compares year, month and day only, so the time of day never splits a group.
                return dt.Year == curDt.Year && dt.Month == curDt.Month && dt.Day == curDt.Day;
            });

            LogHelper.D(TAG, $"firstPos = {firstPos}");


            // The current item always matches itself, so firstPos is never -1 here. It equals
            // position exactly when no earlier item shares the day.
            return firstPos == position;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View view = LayoutInflater.From(Context).Inflate(Resource.Layout.listitem_billservice, parent, false);
            var viewHolder = new DetailsBillServiceViewHolder(view);

            view.Click += (sender, e) => ClickEventHandler.Run(() =>
            {
                ItemClick?.Invoke(this, new EventArgs<long>
                {
                    Value = viewHolder.Key
                });
            });

            return viewHolder;
        }
    }
}
