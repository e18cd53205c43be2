/*
 * Shows one resource balance (minutes, messages or data) as a circular widget with a value, a unit
 * label and an expiry caption. The public Set picks a number format and a unit-label function by
 * unit type and passes them to the private Set, which fills the text views. Unit types other than
 * these three leave the view unchanged. A value of -1 stands for an unlimited balance and swaps
 * the number for an image. The progress bar is hidden from construction on, and Set only resets it
 * to zero.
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
    public class CircularResourceBalanceProgressView : RelativeLayout, IResourceBalanceProgressView
    {
        private ProgressBar _progressBar;
        private TextView _valueTextView, _unitTextView, _captionTextView;
        private Android.Views.View _circularDottedFullView;
        private ImageView _unlimitImageView;

        /// <summary>
        /// The parameterless form uses the activity currently tracked by the CrossCurrentActivity
        /// plugin as its context, so an activity must be current when it is called.
        /// </summary>
        public CircularResourceBalanceProgressView() :
            this(CrossCurrentActivity.Current.Activity)
        {
        }

        public CircularResourceBalanceProgressView(Context context) :
            this(context, null)
        {
        }

        public CircularResourceBalanceProgressView(Context context, IAttributeSet attrs) :
            base(context, attrs)
        {
            LayoutInflater inflater = LayoutInflater.From(context);

            inflater.Inflate(Resource.Layout.BalanceProgressCircularLayout, this);

            _progressBar = base.FindViewById<ProgressBar>(Resource.Id.circularProgressBar);

            _valueTextView = base.FindViewById<TextView>(Resource.Id.circularValueTextView);
            _valueTextView.Visibility = ViewStates.Visible;

            _unitTextView = base.FindViewById<TextView>(Resource.Id.circularResourceTypeTextView);
            _captionTextView = base.FindViewById<TextView>(Resource.Id.circularCaptionTextView);

            _circularDottedFullView = FindViewById<Android.Views.View>(Resource.Id.CircularDottedFullView);

            _unlimitImageView = base.FindViewById<ImageView>(Resource.Id.circularUnlimitImageView);
            _unlimitImageView.Visibility = ViewStates.Gone;

            // In the initial state the dotted full circle is shown in place of the progress bar,
            // and nothing in Set changes the visibility of either.
            _circularDottedFullView.Visibility = ViewStates.Visible;
            _progressBar.Visibility = ViewStates.Gone;
        }

        public void Set(Content<ResourceBalance> resourceBalance)
        {
            switch (resourceBalance.Metadata.UnitType)
            {
                case UnitType.Seconds:
                    {
                        // Minute labels use the nominative quantity form, chosen from the integer
                        // count that the private Set passes in.
                        Set
                        (
                            resourceBalance,
                            "N0",
                            (x) => base.Context.Resources.GetRussianQuantityString(QuantityStringUnit.Minutes, QuantityStringCase.Nominative, x)
                        );

                        break;
                    }
                case UnitType.Messages:
                    {
                        Set
                        (
                            resourceBalance,
                            "N0",
                            (x) => base.Context.Resources.GetString(Resource.String.unit_messages)
                        );

                        break;
                    }
                case UnitType.Bytes:
                    {
                        // Data values are megabytes and switch to gigabytes at 1024. The value is
                        // divided for the texts and put back afterwards, so the passed balance
                        // keeps its megabytes. Examples: 1536 becomes 1.5 and is shown with N1 as
                        // "1.5"; 2048 becomes 2 and is shown with N0 as "2".
                        if (resourceBalance.Metadata.Value >= 1024d)
                        {
                            // Value is changed in place on the caller's balance; if the inner Set
                            // throws, the balance is left in gigabytes.
                            resourceBalance.Metadata.Value = resourceBalance.Metadata.Value / 1024d;

                            Set
                            (
                                resourceBalance,
                                resourceBalance.Metadata.Value == (int)resourceBalance.Metadata.Value ? "N0" : "N1",
                                (x) => base.Context.Resources.GetString(Resource.String.unit_gigabytes)
                            );

                            resourceBalance.Metadata.Value = resourceBalance.Metadata.Value * 1024d;
                        }
                        else
                        {
                            Set
                            (
                                resourceBalance,
                                resourceBalance.Metadata.Value == (int)resourceBalance.Metadata.Value ? "N0" : "N1",
                                (x) => base.Context.Resources.GetString(Resource.String.unit_megabytes)
                            );
                        }

                        break;
                    }
            }
        }

        private void Set(Content<ResourceBalance> resourceBalance, string valueFormat, Func<int, string> unit)
        {
            // An unlimited balance is marked by exactly -1. Since the gigabyte branch only runs
            // for values of 1024 and up, -1 always arrives here undivided.
            if (resourceBalance.Metadata.Value == -1)
            {
                // The infinity text is set but hidden; the unlimit image is shown in its place.
                _valueTextView.Text = "∞";

                _unlimitImageView.Visibility = ViewStates.Visible;
                _valueTextView.Visibility = ViewStates.Gone;

                switch (resourceBalance.Metadata.UnitType)
                {
                    case UnitType.Bytes:
                        {
                            _unitTextView.Text = base.Context.Resources.GetString(Resource.String.unit_gigabytes);
                            break;
                        }
                    case UnitType.Seconds:
                    case UnitType.Messages:
                        {
                            // An unlimited balance has no count, so the label is chosen as for a
                            // count of 100.
                            _unitTextView.Text = unit(100);
                            break;
                        }

                }

                _progressBar.Progress = 0;
            }
            else
            {
                // InvariantCulture fixes the separators whatever the device locale: N1 of 1.5
                // gives "1.5" and N0 of 1234 gives "1,234".
                _valueTextView.Text = resourceBalance.Metadata.Value.ToString(valueFormat, CultureInfo.InvariantCulture);

                _unlimitImageView.Visibility = ViewStates.Gone;
                _valueTextView.Visibility = ViewStates.Visible;

                // A zero data balance is labelled in gigabytes, not in the megabytes its branch
                // would otherwise give.
                if (resourceBalance.Metadata.Value == 0 && resourceBalance.Metadata.UnitType.Equals(UnitType.Bytes))
                    _unitTextView.Text = base.Context.Resources.GetString(Resource.String.unit_gigabytes);
                else
                    _unitTextView.Text = unit((int)resourceBalance.Metadata.Value);

                _progressBar.Progress = 0;
            }

            // When ExpiryDate is null, the caption text is set to null.
            _captionTextView.Text = resourceBalance.Metadata.ExpiryDate?.ToString(DateTimeFormat.Short);
        }
    }
}
