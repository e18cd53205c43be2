/*
 * Card with a header and a WebView body that expands or collapses when the header is tapped.
 * Initialize inflates the layout, sets the title and renders the description; the web client's
 * Rendered event then subscribes the header click. HeaderView_Click measures or reads the body
 * height and starts an animator that scales the body height and turns the expand icon together.
 */
using Android.Animation;
using Android.Content;
using Android.Content.Res;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using System;
using Calvanix.LANNORIA.Mobile.Droid.Extensions;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;

namespace Calvanix.LANNORIA.Mobile.Droid.Views
{
    /// <summary>
    /// Карточка с заглавием, по касанию поднимается или опускается тело карточки.
    /// </summary>
    public class CollapsibleCard : FrameLayout
    {
        private View _headerView;

        private SpannableTextView _headerTextView;
        private AppCompatImageView _headerExpandIconView;

        private View _bodyView;
        private Android.Webkit.WebView _bodyWebView;

        public CollapsibleCard(Context context)
            : this(context, "", "")
        {
        }

        public CollapsibleCard(Context context, string title, string description)
            : base(context)
        {
            Initialize(context, title, description);
        }

        public CollapsibleCard(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            // Title and description come from the CollapsibleCard styleable attributes in XML. The
            // typed array is recycled before Initialize, because both strings have already been
            // read.
            TypedArray styledAttributes = context.ObtainStyledAttributes(attrs, Resource.Styleable.CollapsibleCard, 0, 0);

            string title = styledAttributes.GetString(Resource.Styleable.CollapsibleCard_collapsibleCardTitle);
            string description = styledAttributes.GetString(Resource.Styleable.CollapsibleCard_collapsibleCardDescription);

            styledAttributes.Recycle();

            Initialize(context, title, description);
        }

        /// <summary>
        /// The JNI constructor skips Initialize, so the child view fields stay null when an
        /// instance is created this way.
        /// </summary>
        public CollapsibleCard(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Replaces the header text with the feature key and renders the feature value into the
        /// body; the new render raises Rendered again.
        /// </summary>
        public void Set(Models.MiddleApi.Shared.Feature feature)
        {
            _headerTextView.Text = feature.Key;
            _bodyWebView.Render(feature.Value);
        }

        private void Initialize(Context context, string title, string description)
        {
            View view = LayoutInflater.From(context)
                                      .Inflate(Resource.Layout.CollapsibleCardLayout, this, true);

            _headerView = view.FindViewById<View>(Resource.Id.collapsibleCardHeaderRelativeLayout);
            _headerTextView = _headerView.FindViewById<SpannableTextView>(Resource.Id.collapsibleCardHeaderTextView);
            _headerExpandIconView = _headerView.FindViewById<AppCompatImageView>(Resource.Id.collapsibleCardHeaderExpandIconView);

            _bodyView = view.FindViewById<View>(Resource.Id.collapsibleCardBodyRelativeLayout);
            _bodyWebView = _bodyView.FindViewById<Android.Webkit.WebView>(Resource.Id.collapsibleCardBodyWebView);

            // A missing title leaves the header text from the layout in place.
            if (title.IsPresent())
                _headerTextView.Text = title;

            var client = new InterceptingWebViewClient();
            // Tapping cannot expand the card before the content has rendered. Until then nothing
            // is subscribed to the header click, so the measured height would not yet be
            // meaningful. A later render (Set) leaves it subscribed once.
            client.Rendered += ((s, e) => { _headerView.Click -= HeaderView_Click; _headerView.Click += HeaderView_Click; });

            _bodyWebView.UseDefaultSettings(client, false);
            _bodyWebView.Render(description);
        }

        private void HeaderView_Click(object sender, EventArgs e)
        {
            // A body height of 0 is taken to mean the card is collapsed.
            if (_bodyView.Height == 0)
            {
                // Measuring at the current width with an unspecified height gives the full content
                // height, which is the target of the expand animation.
                _bodyView.Measure(MeasureSpec.MakeMeasureSpec(_bodyView.Width, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified));
                var animator = CreateAnimator(0, 1, _bodyView.MeasuredHeight, 300);

                animator.Start();
            }
            else
            {
                // Collapsing starts from the current height and runs faster, 200 ms against 300 ms
                // for expanding.
                var animator = CreateAnimator(1, 0, _bodyView.Height, 200);

                animator.Start();
            }
        }

        /// <summary>
        /// The animated float runs from the from value to the to value, between 0 and 1, and scales
        /// both outputs; e.g. a height of 400 at 0.5 gives a 200 px body and a 90 degree icon.
        /// </summary>
        private ValueAnimator CreateAnimator(int from, int to, int height, long duration)
        {
            ValueAnimator animator = ValueAnimator.OfFloat(from, to);

            animator.SetInterpolator(new Android.Views.Animations.DecelerateInterpolator());
            animator.SetDuration(duration);
            animator.Update += ((s, e) =>
            {
                _headerExpandIconView.Rotation = 180f * (float)e.Animation.AnimatedValue;
                _headerExpandIconView.PostInvalidate();

                // The layout parameters are assigned back after Height is changed, so that the
                // view picks up the new height.
                ViewGroup.LayoutParams p = _bodyView.LayoutParameters;

                p.Height = (int)Math.Round(height * (float)e.Animation.AnimatedValue);
                _bodyView.LayoutParameters = p;
            });

            return animator;
        }
    }
}
