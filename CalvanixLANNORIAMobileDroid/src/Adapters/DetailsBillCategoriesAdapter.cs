/*
 * Shows bill detail categories in a RecyclerView, one row per DetailsCategory with its name,
 * charged sum and an icon picked from the category id. OnCreateViewHolder inflates a row and hooks
 * its click, and OnBindViewHolder fills a recycled holder from Items. The holder's Key carries the
 * bound category id to the ItemClick subscribers. Items is the caller's list as passed in, so the
 * adapter shows whatever that list holds at bind time.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using AndroidX.RecyclerView.Widget;
using Android.Views;
using Android.Widget;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.AccountService;
using Calvanix.LANNORIA.Mobile.Extensions;

namespace Calvanix.LANNORIA.Mobile.Droid.Adapters
{
    internal class DetailsBillCategoriesAdapter : RecyclerView.Adapter
    {
        public Context Context { get; }
        public List<DetailsCategory> Items { get; }

        /// <summary>
        /// Raised with the category id of the tapped row, not its adapter position.
        /// </summary>
        public event EventHandler<EventArgs<int>> ItemClick;

        public override int ItemCount => Items.Count;

        public DetailsBillCategoriesAdapter(Context context, List<DetailsCategory> items)
        {
            Context = context;
            Items = items;
        }

        private class DetailsBillCategoryViewHolder : RecyclerView.ViewHolder
        {
            private readonly TextView _nameView;
            private readonly TextView _sumView;
            private readonly ImageView _indicatorView;

            /// <summary>
            /// Overwritten on every Bind, so a recycled holder reports the id of the row it
            /// currently shows.
            /// </summary>
            public int Key;

            public DetailsBillCategoryViewHolder(View view) : base(view)
            {
                _nameView = view.FindViewById<TextView>(Resource.Id.nameView);
                _sumView = view.FindViewById<TextView>(Resource.Id.sumView);
                _indicatorView = view.FindViewById<ImageView>(Resource.Id.indicatorView);
            }

            public void Bind(DetailsCategory category)
            {
                Key = category.IdCategory;

                _nameView.Text = category.NameCategory;
                // Uses two decimals and invariant separators whatever the device locale, so a sum
                // of 1234.5 becomes "1,234.50 ₽".
                _sumView.Text = category.SumCharges.ToString("N2", System.Globalization.CultureInfo.InvariantCulture) + " ₽";

                // Ids 1 through 6 each get their own icon, and any other id falls back to the
                // generic one. Every branch sets the background, so a recycled row never keeps a
                // previous row's icon.
                switch (category.IdCategory)
                {
                    case 1:
                        _indicatorView.SetBackgroundResource(Resource.Mipmap.ic_purchases_movile);
                        break;

                    case 2:
                        _indicatorView.SetBackgroundResource(Resource.Mipmap.ic_purchases_internet);
                        break;

                    case 3:
                        _indicatorView.SetBackgroundResource(Resource.Mipmap.ic_purchases_dolgosrochniy);
                        break;

                    case 4:
                        _indicatorView.SetBackgroundResource(Resource.Mipmap.ic_purchases_connection);
                        break;

                    case 5:
                        _indicatorView.SetBackgroundResource(Resource.Mipmap.ic_purchases_ip_phone);
                        break;

                    case 6:
                        _indicatorView.SetBackgroundResource(Resource.Mipmap.ic_purchases_refund);
                        break;

                    default:
                        _indicatorView.SetBackgroundResource(Resource.Mipmap.ic_purchases_other);
                        break;
                }
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var v = (DetailsBillCategoryViewHolder)holder;
            v.Bind(Items[position]);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View view = LayoutInflater.From(Context).Inflate(Resource.Layout.listitem_billcategory, parent, false);
            var viewHolder = new DetailsBillCategoryViewHolder(view);

            // Attached once per created view. It reads viewHolder.Key when the tap happens, not
            // when the view is made, so it stays correct after recycling.
            view.Click += (sender, e) => ClickEventHandler.Run(() =>
            {
                ItemClick?.Invoke(this, new EventArgs<int>
                {
                    Value = viewHolder.Key
                });
            });

            return viewHolder;
        }
    }
}
