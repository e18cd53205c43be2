/*
 * Shows resource balances (minutes, messages and data) as rows with a title, a value, a unit
 * label, an expiry date and a button. OnCreateViewHolder inflates content_resource_balance, and
 * OnBindViewHolder hands the item at that position to the holder's Bind, which formats
 * Metadata.Value according to Metadata.UnitType. A value of -1 is shown as the
 * cellular_minutes_infinity string, with a blank unit and the balance-left label hidden. Because
 * holders are recycled, Bind first makes the balance-left label visible again.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using System;
using System.Collections.Generic;
using System.Globalization;
using Calvanix.LANNORIA.Mobile.Droid.Extensions;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.AccountService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;

namespace Calvanix.LANNORIA.Mobile.Droid.Adapters
{
    public class PackagesAdapter : RecyclerView.Adapter
    {
        public override int ItemCount => Items.Count;

        public Context Context { get; }
        public List<Content<ResourceBalance>> Items { get; }

        public PackagesAdapter(Context context, List<Content<ResourceBalance>> items)
        {
            Context = context;
            Items = items;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            ((ResourceBalanceViewHolder)holder).Bind(Items[position]);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(Context).Inflate(Resource.Layout.content_resource_balance, parent, false);

            return new ResourceBalanceViewHolder(view);
        }

        private class ResourceBalanceViewHolder : RecyclerView.ViewHolder
        {
            private readonly TextView _titleTextView;
            private readonly TextView _valueTextView;
            private readonly TextView _unitTextView;
            private readonly TextView _balanceLeftTextView;
            private readonly TextView _expiryDateTextView;
            private readonly AppCompatButton _button;

            public ResourceBalanceViewHolder(View view)
                : base(view)
            {
                _titleTextView = view.FindViewById<TextView>(Resource.Id.titleTextView);
                _valueTextView = view.FindViewById<TextView>(Resource.Id.valueTextView);
                _unitTextView = view.FindViewById<TextView>(Resource.Id.unitTextView);
                _balanceLeftTextView = view.FindViewById<TextView>(Resource.Id.balanceLeftTextView);
                _expiryDateTextView = view.FindViewById<TextView>(Resource.Id.expiryDateTextView);

                _button = view.FindViewById<AppCompatButton>(Resource.Id.button);
                // Subscribed once per holder in the constructor, not in Bind, so recycling does
                // not attach the handler a second time.
                _button.Click += Button_Click;
            }

            private void Button_Click(object sender, EventArgs e)
            {
                ClickEventHandler.Run(() =>
                {

                });
            }

            public void Bind(Content<ResourceBalance> resourceBalance)
            {
                _titleTextView.Text = resourceBalance.Title;
                // A null ExpiryDate yields null text, which clears any date left from the previous
                // item.
                _expiryDateTextView.Text = resourceBalance.Metadata.ExpiryDate?.ToString(DateTimeFormat.RelativeDate);
                // Reset on every bind because the unlimited branches hide it. Without this reset,
                // a recycled row would keep the label hidden for a finite balance.
                _balanceLeftTextView.Visibility = ViewStates.Visible;

                switch (resourceBalance.Metadata.UnitType)
                {
                    case UnitType.Minutes:
                        {
                            // -1 marks an unlimited balance in each of the three unit cases.
                            if (resourceBalance.Metadata.Value == -1)
                            {
                                _valueTextView.Text = ItemView.Context.Resources.GetString(Resource.String.cellular_minutes_infinity);
                                _unitTextView.Text = " ";
                                _balanceLeftTextView.Visibility = ViewStates.Gone;
                            }
                            else
                            {
                                // N0 with the invariant culture rounds to a whole number and
                                // groups thousands with commas, so 1500 gives "1,500 ". The
                                // trailing space separates the value from the unit text.
                                _valueTextView.Text = resourceBalance.Metadata.Value.ToString("N0", CultureInfo.InvariantCulture) + " ";
                                // The unit word comes from GetRussianQuantityString for
                                // QuantityStringUnit.Minutes in the nominative case, passing the
                                // value truncated to int.
                                _unitTextView.Text = ItemView.Context.Resources.GetRussianQuantityString(QuantityStringUnit.Minutes, QuantityStringCase.Nominative, (int)resourceBalance.Metadata.Value);
                            }

                            break;
                        }
                    case UnitType.Messages:
                        {
                            if (resourceBalance.Metadata.Value == -1)
                            {
                                _valueTextView.Text = ItemView.Context.Resources.GetString(Resource.String.cellular_minutes_infinity);
                                _unitTextView.Text = " ";
                                _balanceLeftTextView.Visibility = ViewStates.Gone;
                            }
                            else
                            {
                                _valueTextView.Text = resourceBalance.Metadata.Value.ToString("N0", CultureInfo.InvariantCulture) + " ";
                                // Messages use one fixed unit string whatever the count.
                                _unitTextView.Text = ItemView.Context.Resources.GetString(Resource.String.cellular_messages);
                            }

                            break;
                        }
                    case UnitType.Bytes:
                        {
                            // At or above 1024 the value is divided by 1024 and labelled with the
                            // first (gigabyte) string, e.g. 1536 gives "1.5 " and 2048 gives "2 ".
                            if (resourceBalance.Metadata.Value >= 1024)
                            {
                                var gigabytes = resourceBalance.Metadata.Value / 1024;
                                // N1 is used only when the quotient has a fraction, so 3072 shows
                                // "3 ", 2560 shows "2.5 ", and 1126.4 (quotient 1.1) shows "1.1 ".
                                _valueTextView.Text = gigabytes.ToString(gigabytes == (int)gigabytes ? "N0" : "N1", CultureInfo.InvariantCulture) + " ";
                                _unitTextView.Text = ItemView.Context.Resources.GetString(Resource.String.cellular_megabytes);
                            }
                            else
                            {
                                // -1 is tested only inside the below-1024 branch, and -1 always
                                // falls into that branch.
                                if (resourceBalance.Metadata.Value == -1)
                                {
                                    _valueTextView.Text = ItemView.Context.Resources.GetString(Resource.String.cellular_minutes_infinity);
                                    _unitTextView.Text = " ";
                                    _balanceLeftTextView.Visibility = ViewStates.Gone;
                                }
                                else
                                {
                                    // The same choice between a whole number and one decimal as
                                    // above, so 512 shows "512 " and 300.4 shows "300.4 ".
                                    _valueTextView.Text = resourceBalance.Metadata.Value.ToString(resourceBalance.Metadata.Value == (int)resourceBalance.Metadata.Value ? "N0" : "N1", CultureInfo.InvariantCulture) + " ";
                                    // Zero uses the first (gigabyte) string and any other small
                                    // value the second (megabyte) one, as the other data views
                                    // label zero in gigabytes.
                                    if (resourceBalance.Metadata.Value == 0)
                                    {
                                        _unitTextView.Text = ItemView.Context.Resources.GetString(Resource.String.cellular_megabytes);
                                    }
                                    else
                                    {
                                        _unitTextView.Text = ItemView.Context.Resources.GetString(Resource.String.cellular_megabytes2);
                                    }
                                }
                            }

                            break;
                        }
                }
            }
        }
    }
}
