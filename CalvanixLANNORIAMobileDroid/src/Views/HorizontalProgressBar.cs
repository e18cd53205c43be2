/*
 * Wraps a MaterialProgressBar, inflated from a layout inside a FrameLayout, and exposes its
 * indeterminate flag, progress and maximum as properties. Every constructor calls Initialize, so
 * the inner bar exists before any property is used, and its track is hidden.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using XamarinBindings.MaterialProgressBar;
using FrameLayout = Android.Widget.FrameLayout;

namespace Calvanix.LANNORIA.Mobile.Droid.Views
{
    public class HorizontalProgressBar : FrameLayout
    {
        private MaterialProgressBar _materialProgressBar;

        /// <summary>
        /// These properties keep no state of their own and read and write the inner bar directly.
        /// </summary>
        public bool IsIndeterminate
        {            get => _materialProgressBar.Indeterminate;
            set => _materialProgressBar.Indeterminate = value;        }

        public int Progress
        {            get => _materialProgressBar.Progress;
            set => _materialProgressBar.Progress = value;           }
        
        public int MaximumProgress
        {            get => _materialProgressBar.Max;
            set => _materialProgressBar.Max = value;        }

        public HorizontalProgressBar(Context context) : base(context)
        {
            Initialize(context);
        }

        public HorizontalProgressBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context);
        }

        public HorizontalProgressBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Initialize(context);
        }

        public HorizontalProgressBar(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Initialize(context);
        }

        private void Initialize(Context context)
        {
            // With attachToRoot set to true, the inflated layout becomes a child of this frame, so
            // the lookup below finds the bar.
            LayoutInflater.From(context).Inflate(Mobile.Resource.Layout.view_horizontal_progress_bar, this, true);
            _materialProgressBar = FindViewById<MaterialProgressBar>(Mobile.Resource.Id.materialProgressBar);
            // Hides the background track, so only the progress portion is drawn.
            _materialProgressBar.ShowTrack = false;
        }
        
    }
}
