/*
 * Shows one resource balance as a horizontal bar with the remaining value, a unit, an expiry date
 * and a title caption. As in the circular view, the public Set picks formats and a unit-label
 * function by unit type, and the private Set fills the texts. A value of -1 marks an unlimited
 * balance, which shows an image instead of the number. Separate formats are passed for the
 * remaining and initial texts, though each case passes the same format to both. Unit types other
 * than minutes, messages and data leave the view unchanged.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Plugin.CurrentActivity;
using System;
using System.Globalization;
using Calvanix.LANNORIA.Mobile.Droid.Extensions;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.AccountService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;

namespace Calvanix.LANNORIA.Mobile.Droid.Views
{
    public class LinearResourceBalanceProgressView : RelativeLayout, IResourceBalanceProgressView
    {
        private readonly ProgressBar _progressBar;
        private readonly TextView _remainingValueTextView, _initialValueTextView, _expiryDateTextView, _captionTextView;
        private ImageView _unlimitImageView;

        /// <summary>
        /// The parameterless form uses the activity currently tracked by the CrossCurrentActivity
        /// plugin as its context.
        /// </summary>
        public LinearResourceBalanceProgressView() :
            this(CrossCurrentActivity.Current.Activity)
        {
        }

        public LinearResourceBalanceProgressView(Context context) :
            this(context, null)
        {
        }

        public LinearResourceBalanceProgressView(Context context, IAttributeSet attrs) :
            base(context, attrs)
        {
            LayoutInflater inflater = LayoutInflater.From(context);

            inflater.Inflate(Resource.Layout.BalanceProgressLinearLayout, this);

            _progressBar = base.FindViewById<ProgressBar>(Resource.Id.progressBar);

            _remainingValueTextView = base.FindViewById<TextView>(Resource.Id.remainingValueTextView);
            _remainingValueTextView.Visibility = ViewStates.Visible;

            _initialValueTextView = base.FindViewById<TextView>(Resource.Id.initialValueTextView);
            _expiryDateTextView = base.FindViewById<TextView>(Resource.Id.expiryDateTextView);
            _captionTextView = base.FindViewById<TextView>(Resource.Id.captionTextView);

            _unlimitImageView = base.FindViewById<ImageView>(Resource.Id.unlimitImageView);
            // The unlimit image starts hidden and is shown only for an unlimited balance.
            _unlimitImageView.Visibility = ViewStates.Gone;
        }

        public void Set(Content<ResourceBalance> resourceBalance)
        {
            switch (resourceBalance.Metadata.UnitType)
            {
                case UnitType.Seconds:
                    {
                        Set
                        (
                            resourceBalance,
                            "N0",
                            "N0",
                            (x) => base.Context.Resources.GetRussianQuantityString(QuantityStringUnit.Minutes, QuantityStringCase.Genitive, x)
                        );

                        break;
                    }
                case UnitType.Messages:
                    {
                        Set
                        (
                            resourceBalance,
                            "N0",
                            "N0",
                            (x) => base.Context.Resources.GetString(Resource.String.unit_messages)
                        );

                        break;
                    }
                case UnitType.Bytes:
                    {
                        // Megabytes at or above 1024 are shown in gigabytes and put back afterwards.
                        // Example: 3072 becomes 3 and is shown as "3"; 1280 becomes 1.25 and is
                        // shown as "1.3" with N1.
                        if (resourceBalance.Metadata.Value >= 1024d)
                        {
                            resourceBalance.Metadata.Value = resourceBalance.Metadata.Value / 1024d;

                            Set
                            (
                                resourceBalance,
                                resourceBalance.Metadata.Value == (int)resourceBalance.Metadata.Value ? "N0" : "N1",
                                resourceBalance.Metadata.Value == (int)resourceBalance.Metadata.Value ? "N0" : "N1",
                                (x) => base.Context.Resources.GetString(Resource.String.unit_gigabytes)
                            );

                            // Multiplying back leaves the caller's balance in megabytes again; an
                            // exception from the inner Set would leave it divided.
                            resourceBalance.Metadata.Value = resourceBalance.Metadata.Value * 1024d;
                        }
                        else
                        {
                            Set
                            (
                                resourceBalance,
                                resourceBalance.Metadata.Value == (int)resourceBalance.Metadata.Value ? "N0" : "N1",
                                resourceBalance.Metadata.Value == (int)resourceBalance.Metadata.Value ? "N0" : "N1",
                                (x) => base.Context.Resources.GetString(Resource.String.unit_megabytes)
                            );
                        }
                        break;
                    }
            }
        }
        private void Set(Content<ResourceBalance> resourceBalance, string remainingValueFormat, string initialValueFormat, Func<int, string> unit)
        {
            // -1 is the unlimited marker. For data it always reaches here through the megabyte
            // branch, since only values of 1024 and up are divided.
            if (resourceBalance.Metadata.Value == -1d)
            {
                _remainingValueTextView.Text = "∞";

                _unlimitImageView.Visibility = ViewStates.Visible;
                _remainingValueTextView.Visibility = ViewStates.Gone;

                switch (resourceBalance.Metadata.UnitType)
                {
                    case UnitType.Bytes:
                        {
                            // The unit text gets a leading space, the same in every branch.
                            _initialValueTextView.Text = $" {base.Context.Resources.GetString(Resource.String.unit_gigabytes)}";
                            break;
                        }
                    case UnitType.Seconds:
                    case UnitType.Messages:
                        {
                            // An unlimited balance has no count, so the label is chosen as for a
                            // count of 100.
                            _initialValueTextView.Text = $" {unit(100)}";
                            break;
                        }

                }

                // An unlimited balance fills the bar to its maximum.
                _progressBar.Progress = _progressBar.Max;
            }
            else
            {
                // InvariantCulture keeps the decimal point and group separator fixed whatever the
                // device locale.
                _remainingValueTextView.Text = resourceBalance.Metadata.Value.ToString(remainingValueFormat, CultureInfo.InvariantCulture);

                _unlimitImageView.Visibility = ViewStates.Gone;
                _remainingValueTextView.Visibility = ViewStates.Visible;

                // A zero data balance is labelled in gigabytes rather than megabytes.
                if (resourceBalance.Metadata.Value == 0 && resourceBalance.Metadata.UnitType.Equals(UnitType.Bytes))
                    _initialValueTextView.Text = $" {base.Context.Resources.GetString(Resource.String.unit_gigabytes)}";
                else
                    _initialValueTextView.Text = $" {unit((int)resourceBalance.Metadata.Value)}";

                _progressBar.Progress = (int)Math.Round((resourceBalance.Metadata.Value / resourceBalance.Metadata.Value) * 100);
            }

            // The expiry date and caption are written after either branch; with no expiry date the
            // expiry text is set to null.
            _expiryDateTextView.Text = resourceBalance.Metadata.ExpiryDate?.ToString(DateTimeFormat.Short);
            _captionTextView.Text = resourceBalance.Title;
        }
    }
}
