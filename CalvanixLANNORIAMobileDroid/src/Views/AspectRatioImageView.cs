using Android.Content;
using Android.Util;
using Android.Widget;
using Square.Picasso;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.Extensions;

namespace Calvanix.LANNORIA.Mobile.Droid.Views
{
    /// <summary>
    /// Image view that sizes itself from its measured dominant side and an aspect ratio (16:9 by
    /// width unless given otherwise) and shows the image found at Source.
    /// </summary>
    public class AspectRatioImageView : ImageView
    {
        private string _source;

        public AspectRatioProperties AspectRatioProperties { get; }

        public AspectRatioImageView(Context context, AspectRatioProperties aspectRatioProperties) : base(context)
        {
            AspectRatioProperties = aspectRatioProperties ?? new AspectRatioProperties();
        }

        public AspectRatioImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            AspectRatioProperties = new AspectRatioProperties();
        }

        /// <summary>
        /// The URL of the image; a missing one clears the image.
        /// </summary>
        public string Source
        {
            get => _source;
            set
            {
                _source = value;

                if (value.IsPresent())
                    Picasso.With(Context).Load(value).Into(this);
                else
                    SetImageDrawable(null);
            }
        }

        public new ImageView.ScaleType ScaleType
        {
            get => GetScaleType();
            set => SetScaleType(value);
        }

        public int BackgroundResource
        {
            set => SetBackgroundResource(value);
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);

            var (width, height) = AspectRatioProperties.CalculateFor(this);
            SetMeasuredDimension(width, height);
        }
    }
}
