/*
 * Shows the remaining balance of each tariff package as text: a title, an expiry date, and a value
 * with a unit chosen by package type. Bind either takes the unlimited path, which shows a fixed
 * label and hides the balance-left caption, or formats RemainingValue by PackageType. That path
 * uses invariant number formatting and takes the unit string from the app resources. Rows raise no
 * item click event; OnCreateViewHolder only inflates the layout and builds the holder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Android.Content;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.CoordinatorLayout.Widget;
using Calvanix.LANNORIA.Mobile.Droid.Extensions;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Models;

namespace Calvanix.LANNORIA.Mobile.Droid.Adapters
{
    public class PackagesTextAdapter : RecyclerView.Adapter
    {
        public Context Context { get; }
        public List<Package> Items { get; }

        public override int ItemCount => Items.Count;

        public PackagesTextAdapter(Context context, List<Package> items)
        {
            Context = context;
            Items = items;
        }

        class ResourceBalanceViewHolder : RecyclerView.ViewHolder
        {
            private readonly TextView _titleTextView;
            private readonly TextView _valueTextView;
            private readonly TextView _unitTextView;
            private readonly TextView _balanceLeftTextView;
            private readonly TextView _expiryDateTextView;
            private readonly AppCompatButton _button;

            public ResourceBalanceViewHolder(View view) : base(view)
            {
                _titleTextView = view.FindViewById<TextView>(Resource.Id.title);
                _valueTextView = view.FindViewById<TextView>(Resource.Id.value);
                _unitTextView = view.FindViewById<TextView>(Resource.Id.unit);
                _balanceLeftTextView = view.FindViewById<TextView>(Resource.Id.balance_left);
                _expiryDateTextView = view.FindViewById<TextView>(Resource.Id.expiry_date);

                _button = view.FindViewById<AppCompatButton>(Resource.Id.button);
                // Subscribed once, in the constructor, so rebinding the holder does not add
                // further handlers.
                _button.Click += Button_Click;
            }

            void Button_Click(object sender, EventArgs e)
            {
                ClickEventHandler.Run(() =>
                {
                });
            }

            public void Bind(Package package)
            {
                _titleTextView.Text = package.Name;
                // The null-conditional call sets null text for a missing ExpiryDate instead of
                // throwing.
                _expiryDateTextView.Text = package.ExpiryDate?.ToString(DateTimeFormat.D);

                // Unlimited packages return early, so the type switch below never runs and
                // RemainingValue is ignored. The unit text is overwritten with a single space so a
                // recycled row does not keep a previous unit.
                if (package.IsUnlimited)
                {
                    _valueTextView.Text = ItemView.Context.Resources.GetString(Resource.String.unlimited);
                    _unitTextView.Text = " ";
                    _balanceLeftTextView.Visibility = ViewStates.Gone;
                    return;
                }

                // Must be set again here because the unlimited path hides it and the view may be
                // recycled.
                _balanceLeftTextView.Visibility = ViewStates.Visible;

                switch (package.Type)
                {
                    case PackageType.Minutes:
                    case PackageType.MinuteIncoming:
                        _valueTextView.Text = $"{package.RemainingValue.ToString("N0", System.Globalization.CultureInfo.InvariantCulture)} ";
                        // The count is passed truncated to int to choose the word form of the
                        // unit. N0 shows it without decimals and with comma grouping, so 1500
                        // becomes "1,500 ".
                        _unitTextView.Text = ItemView.Context.Resources.GetRussianQuantityString(QuantityStringUnit.Minutes, QuantityStringCase.Nominative, (int)package.RemainingValue);
                        break;
                    case PackageType.Seconds:
                        _valueTextView.Text = $"{package.RemainingValue.ToString("N0", System.Globalization.CultureInfo.InvariantCulture)} ";
                        _unitTextView.Text = ItemView.Context.Resources.GetRussianQuantityString(QuantityStringUnit.Seconds, QuantityStringCase.Nominative, (int)package.RemainingValue);
                        break;
                    case PackageType.SMS:
                        _valueTextView.Text = $"{package.RemainingValue.ToString("N0", System.Globalization.CultureInfo.InvariantCulture)} ";
                        _unitTextView.Text = ItemView.Context.Resources.GetString(Resource.String.sms);
                        break;
                    case PackageType.MbyteDay:
                    case PackageType.MbyteMonth:
                        _valueTextView.Text = $"{package.RemainingValue.ToString("N0", System.Globalization.CultureInfo.InvariantCulture)} ";
                        _unitTextView.Text = ItemView.Context.Resources.GetString(Resource.String.mb);
                        break;
                    case PackageType.Kbyte:
                    case PackageType.Byte:
                        // The threshold tests InitialValue, not RemainingValue, so a package that
                        // started at 1024 or more keeps the large unit even when its remainder
                        // drops below 1024. Example: a remaining value of 2048 shows "2 " with the
                        // gb string.
                        if (package.InitialValue >= 1024)
                        {
                            var val = package.RemainingValue / 1024;

                            // One decimal is shown only when the quotient has a fractional part;
                            // whole results have no decimals.
                            _valueTextView.Text = $"{val.ToString(val != (int)val ? "N1" : "N0", System.Globalization.CultureInfo.InvariantCulture)} ";
                            _unitTextView.Text = ItemView.Context.Resources.GetString(Resource.String.gb);

                        }
                        else
                        {
                            _valueTextView.Text = $"{package.RemainingValue.ToString(package.RemainingValue != (int)package.RemainingValue ? "N1" : "N0", System.Globalization.CultureInfo.InvariantCulture)} ";

                            // When a small package has nothing left, the unit shown is the gb
                            // string instead of mb.
                            if (package.RemainingValue == 0)
                            {
                                _unitTextView.Text = ItemView.Context.Resources.GetString(Resource.String.gb);
                                break;
                            }

                            _unitTextView.Text = ItemView.Context.Resources.GetString(Resource.String.mb);

                        }
                        break;
                }
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var v = (ResourceBalanceViewHolder)holder;
            v.Bind(Items[position]);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View view = LayoutInflater.From(Context).Inflate(Resource.Layout.listitem_packages_text_layout, parent, false);
            return new ResourceBalanceViewHolder(view);
        }
    }
}
