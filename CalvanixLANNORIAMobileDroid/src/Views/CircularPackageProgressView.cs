/*
 * Shows one service package's balance as a circular gauge: the remaining amount, a unit label, an
 * expiry caption, and progress equal to the share already used. The public Set picks a number
 * format and a unit-text function for each package type, converting kilobyte amounts to megabytes,
 * then the private Set fills the views. Unlimited packages swap the number for an image and the
 * progress bar for a full dotted circle. Package types missing from the switch leave the view as
 * it was.
 */
using System;
using System.Globalization;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Plugin.CurrentActivity;
using Calvanix.LANNORIA.Mobile.Droid.Extensions;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Models;

namespace Calvanix.LANNORIA.Mobile.Droid.Views
{
    public class CircularPackageProgressView : RelativeLayout, IPackageProgressView
    {
        private ProgressBar _progressBar;
        private TextView _valueTextView;
        private TextView _unitTextView;
        private TextView _captionTextView;

        private View _circularDottedFullView;
        private ImageView _unlimitImageView;

        /// <summary>
        /// Uses the current foreground activity from CrossCurrentActivity as the context.
        /// </summary>
        public CircularPackageProgressView() : this(CrossCurrentActivity.Current.Activity)
        {
        }

        public CircularPackageProgressView(Context context) : this(context, null)
        {
        }

        public CircularPackageProgressView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            // Inflates into this layout, so the FindViewById calls below search the inflated
            // children; the visibilities set here are the starting state until Set changes them.
            LayoutInflater.From(context).Inflate(Mobile.Resource.Layout.view_circular_package_progress, this);
            _progressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);
            _valueTextView = FindViewById<TextView>(Resource.Id.textViewValue);
            _valueTextView.Visibility = ViewStates.Visible;
            _unitTextView = FindViewById<TextView>(Resource.Id.textViewUnit);
            _captionTextView = FindViewById<TextView>(Resource.Id.textViewCaption);
            _circularDottedFullView = FindViewById<View>(Resource.Id.viewDottedFullCircle);
            _unlimitImageView = FindViewById<ImageView>(Resource.Id.imageViewUnlimit);
            _unlimitImageView.Visibility = ViewStates.Gone;
        }
        public void Set(Package package)
        {
            switch (package.Type)
            {
                case PackageType.Minutes:
                case PackageType.OwnBrandVoice:
                    // The unit function gets the integer amount so the Russian plural form matches
                    // the number shown; minutes and own-brand voice share the minutes wording.
                    Set(package, "N0", x => Context.Resources.GetRussianQuantityString(QuantityStringUnit.Minutes, QuantityStringCase.Nominative, x));
                    break;
                case PackageType.Seconds:
                    Set(package, "N0", x => Context.Resources.GetRussianQuantityString(QuantityStringUnit.Seconds, QuantityStringCase.Nominative, x));
                    break;
                case PackageType.TextMessages:
                    Set(package, "N0", x => Context.Resources.GetString(Mobile.Resource.String.SMSlc));
                    break;

                case PackageType.OutgoingMultimediaMessages:
                case PackageType.IncomingMultimediaMessages:
                    // Multimedia message amounts keep two decimals, and the unit text does not
                    // depend on the amount.
                    Set(package, "N2", x => Context.Resources.GetString(Mobile.Resource.String.SMSkm));
                    break;

                case PackageType.Megabytes:
                case PackageType.FreeResourceMegabytes:
                    // Values of 1024 KB or more are shown in MB: initial 2048, remaining 1536
                    // becomes 2 and 1.5, shown as "1.5"; the package gets its values back after.
                    if (package.InitialValue >= 1024)
                    {
                        package.RemainingValue /= 1024;
                        package.InitialValue /= 1024;
                        // Whole amounts format with N0 and others with N1, using invariant culture
                        // later; for example, 1500 becomes "1,500" and 1.25 becomes "1.3".
                        Set(package, package.RemainingValue == (int)package.RemainingValue ? "N0" : "N1", x => Context.Resources.GetString(Mobile.Resource.String.SMSmb));
                        package.RemainingValue *= 1024;
                        package.InitialValue *= 1024;
                    }
                    else
                        Set(package, package.RemainingValue == (int)package.RemainingValue ? "N0" : "N1", x => Context.Resources.GetString(Mobile.Resource.String.SMSkb));
                    break;
            }
        }

        /// <summary>
        /// valueFormat applies only to RemainingValue; unit maps an integer amount to its label.
        /// </summary>
        private void Set(Package package, string valueFormat, Func<int, string> unit)
        {
            
            if (package.IsUnlimited)
            {
                // The infinity text is set but then hidden; the unlimit image is what appears.
                _valueTextView.Text = "∞";
                _unlimitImageView.Visibility = ViewStates.Visible;
                _valueTextView.Visibility = ViewStates.Gone;
                switch (package.Type)
                {
                    case PackageType.Seconds:
                    case PackageType.Minutes:
                    case PackageType.OwnBrandVoice:
                    case PackageType.TextMessages:
                    case PackageType.OutgoingMultimediaMessages:
                    case PackageType.IncomingMultimediaMessages:
                        // For unlimited counts, the unit label is taken for an amount of 100 to
                        // choose the plural form.
                        _unitTextView.Text = unit(100);
                        break;
                    case PackageType.Megabytes:
                    case PackageType.FreeResourceMegabytes:
                        // Unlimited data is always labelled in megabytes.
                        _unitTextView.Text = Context.Resources.GetString(Mobile.Resource.String.SMSmb);
                        break;

                }
                _progressBar.Progress = 0;
                _circularDottedFullView.Visibility = ViewStates.Visible;
                _progressBar.Visibility = ViewStates.Gone;
            }
            else
            {
                _valueTextView.Text = package.RemainingValue.ToString(valueFormat, CultureInfo.InvariantCulture);
                _unlimitImageView.Visibility = ViewStates.Gone;
                _valueTextView.Visibility = ViewStates.Visible;
                // A zero data balance is labelled in megabytes, even for packages below 1024 that
                // are otherwise shown in kilobytes.
                if (package.RemainingValue == 0
                    && (package.Type == PackageType.Megabytes || package.Type == PackageType.FreeResourceMegabytes))
                    _unitTextView.Text = Context.Resources.GetString(Mobile.Resource.String.SMSmb);
                else
                    _unitTextView.Text = unit((int)package.RemainingValue);
                // Progress is the used percentage: initial 500 and remaining 125 give (375 / 500)
                // * 100 = 75.
                _progressBar.Progress = (int)Math.Round((package.InitialValue - package.RemainingValue) / package.InitialValue * 100);
                _circularDottedFullView.Visibility = ViewStates.Gone;
                _progressBar.Visibility = ViewStates.Visible;
            }
            // With no expiry date, the caption receives null text.
            _captionTextView.Text = package.ExpiryDate?.ToString(DateTimeFormat.DateMonthNameYear);
        }


    }
}
