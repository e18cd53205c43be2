/*
 * Shows one tariff package as a bar with remaining and initial amounts, an expiry date and a
 * caption, using views inflated from a layout into this RelativeLayout. The public Set picks
 * number formats and a unit-text function from the package type, and the private Set fills the
 * views with them. It handles two states: unlimited packages show an image in place of the
 * remaining number and a full bar; limited ones show the numbers and a percentage bar.
 */
using System;
using System.Globalization;
using System.Text;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Calvanix.LANNORIA.Mobile.Droid.Extensions;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Models;
using JavaColor = Android.Graphics.Color;

namespace Calvanix.LANNORIA.Mobile.Droid.Views
{
    public class LinearPackageProgressView : RelativeLayout, IPackageProgressView
    {
        private readonly ProgressBar _progressBar;
        private readonly TextView _remainingValueTextView;
        private readonly TextView _initialValueTextView;
        private readonly TextView _expiryDateTextView;
        private readonly TextView _captionTextView;
        /// <summary>
        /// Starts Gone and is switched on only for unlimited packages, while the remaining-value
        /// text is switched the other way.
        /// </summary>
        private ImageView _unlimitImageView;

        /// <summary>
        /// Uses the activity tracked by CrossCurrentActivity as the context, so it needs a current
        /// activity when called.
        /// </summary>
        public LinearPackageProgressView() : this(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity) { }

        public LinearPackageProgressView(Context context) : this(context, null) { }

        public LinearPackageProgressView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            // Attaching to this makes the layout's views children of this view, so the
            // FindViewById calls below look them up in it.
            LayoutInflater.From(context).Inflate(Resource.Layout.package_progress_item, this);

            _progressBar = FindViewById<ProgressBar>(Resource.Id.package_progress_bar);
            _remainingValueTextView = FindViewById<TextView>(Resource.Id.package_remaining_value_text);
            _remainingValueTextView.Visibility = ViewStates.Visible;
            _initialValueTextView = FindViewById<TextView>(Resource.Id.package_initial_value_text);
            _expiryDateTextView = FindViewById<TextView>(Resource.Id.package_expiry_date);
            _captionTextView = FindViewById<TextView>(Resource.Id.package_caption);
            _unlimitImageView = FindViewById<ImageView>(Resource.Id.package_unlimit_imageView);
            _unlimitImageView.Visibility = ViewStates.Gone;
        }
        /// <summary>
        /// Types not listed under a case reach the default branch, and the views keep whatever text
        /// and progress they had before.
        /// </summary>
        public void Set(Package package)
        {
            switch (package.Type)
            {
                case PackageType.Unknown:
                case PackageType.Minutes:
                    Set(package, "N0", "N0", x => Resources.GetRussianQuantityString(QuantityStringUnit.Minutes, QuantityStringCase.Genitive, x));
                    break;

                case PackageType.Seconds:
                    Set(package, "N0", "N0", x => Resources.GetRussianQuantityString(QuantityStringUnit.Seconds, QuantityStringCase.Genitive, x));
                    break;

                case PackageType.Messages:
                    // The unit text ignores the count, unlike the minute and second cases, which
                    // pass it to GetRussianQuantityString.
                    Set(package, "N0", "N0", x => Resources.GetString(Resource.String.ClosedPositionListCount));
                    break;

                case PackageType.Megabytes:
                case PackageType.GigaBytes:
                    Set(package, "N2", "N2", x => Resources.GetString(Resource.String.MBSTitle));
                    break;

                case PackageType.MBitPerSec:
                case PackageType.KBitPerSec:
                    // Speed values of 1024 or more are divided by 1024 for the texts and put back
                    // afterwards, and the unit text becomes Mbit/s. For example, 2048 and 1536 are
                    // shown as "2" and "1.5".
                    if (package.InitialValue >= 1024)
                    {
                        package.RemainingValue /= 1024;
                        package.InitialValue /= 1024;
                        // A whole value gets N0 and any other gets N1, so a value with a
                        // fractional part shows one decimal.
                        Set(package,
                            package.RemainingValue == (int)package.RemainingValue ? "N0" : "N1",
                            package.InitialValue == (int)package.InitialValue ? "N0" : "N1",
                            x => Resources.GetString(Resource.String.MbitPerSecTitle));
                        package.RemainingValue *= 1024;
                        package.InitialValue *= 1024;
                    }
                    else
                    {
                        Set(package,
                            package.RemainingValue == (int)package.RemainingValue ? "N0" : "N1",
                            package.InitialValue == (int)package.InitialValue ? "N0" : "N1",
                            x => Resources.GetString(Resource.String.KbitPerSecTitle));
                    }
                    break;

                default:
                    break;
            }
        }
        /// <summary>
        /// The unit function takes a count as int; in the limited branch it receives the initial
        /// value truncated.
        /// </summary>
        private void Set(Package package, string remainingValueFormat, string initialValueFormat, Func<int, string> unit)
        {
            if (package.IsUnlimited)
            {
                // This text is hidden on the next lines, so the ∞ sign is not seen while the image
                // is visible.
                _remainingValueTextView.Text = "∞";
                _unlimitImageView.Visibility = ViewStates.Visible;
                _remainingValueTextView.Visibility = ViewStates.Gone;

                switch (package.Type)
                {
                    case PackageType.Unknown:
                    case PackageType.Minutes:
                    case PackageType.Megabytes:
                    case PackageType.GigaBytes:
                    case PackageType.Seconds:
                    case PackageType.Messages:
                        // Unit text is built with the count 100 here, because an unlimited package
                        // has no initial value to show.
                        _initialValueTextView.Text = $" {unit(100)}";
                        break;

                    case PackageType.MBitPerSec:
                    case PackageType.KBitPerSec:
                        // Speed packages always show the Mbit/s title when unlimited, including
                        // KBitPerSec.
                        _initialValueTextView.Text = $" {Resources.GetString(Resource.String.MbitPerSecTitle)}";
                        break;

                    default:
                        break;
                }

                // An unlimited package always shows a full bar, whatever its stored values.
                _progressBar.Progress = _progressBar.Max;
            }
            else
            {
                // Invariant culture makes the output the same on every device, for example 1234.5
                // with N2 gives "1,234.50".
                _remainingValueTextView.Text = package.RemainingValue.ToString(remainingValueFormat, CultureInfo.InvariantCulture);
                _unlimitImageView.Visibility = ViewStates.Gone;
                _remainingValueTextView.Visibility = ViewStates.Visible;

                // A speed package with nothing left shows only the Mbit/s title, without the " из"
                // part and initial amount.
                if (package.RemainingValue == 0 && (package.Type.Equals(PackageType.KBitPerSec) || package.Type.Equals(PackageType.MBitPerSec)))
                {
                    _initialValueTextView.Text = $" {Resources.GetString(Resource.String.MbitPerSecTitle)}";
                }
                else
                {
                    _initialValueTextView.Text = $" из {package.InitialValue.ToString(initialValueFormat, CultureInfo.InvariantCulture)} {unit((int)package.InitialValue)}";
                }

                // The bar holds a percentage of the initial value, for example 30 left of 120
                // gives 30 / 120 * 100 = 25.
                _progressBar.Progress = (int)Math.Round(package.RemainingValue / package.InitialValue * 100);
            }

            // With no expiry date the conditional access gives null, so the date text is set to
            // null.
            _expiryDateTextView.Text = package.ExpiryDate?.ToString(DateTimeFormat.DefaultDate);
            _captionTextView.Text = package.Name;
        }
    }
}
