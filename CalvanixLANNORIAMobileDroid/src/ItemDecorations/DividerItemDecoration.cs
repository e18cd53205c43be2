/*
 * Draws the theme's list divider drawable over a RecyclerView, one strip after each laid-out
 * child. The constructor resolves the drawable once from the context theme. OnDrawOver builds a
 * rectangle for each child from the parent's padding and the child's bottom or right edge plus its
 * margin, and Draw applies those bounds and paints. DividerItemDecorationX has the same fields,
 * constructor and drawing steps as a separate type.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Calvanix.LANNORIA.Mobile.Droid.Extensions;

namespace Calvanix.LANNORIA.Mobile.Droid.ItemDecorations
{
    public class DividerItemDecoration : RecyclerView.ItemDecoration
    {
        /// <summary>
        /// Resolved once at construction and reused for every child, so its bounds are overwritten
        /// on each Draw call.
        /// </summary>
        private readonly Drawable _divider;
        private readonly LinearLayoutOrientation _orientation;

        public DividerItemDecoration(
            Context context,
            LinearLayoutOrientation orientation = LinearLayoutOrientation.Vertical)
        {
            // The typed array holds only the listDivider attribute, so index 0 below reads exactly
            // that attribute.
            var styledAttributes = context.ObtainStyledAttributes(new[] {Android.Resource.Attribute.ListDivider});
            _divider = styledAttributes.GetDrawable(0);
            // The drawable is read out before the TypedArray goes back to the platform pool, so it
            // stays usable afterwards.
            styledAttributes.Recycle();
            _orientation = orientation;
        }

        /// <summary>
        /// OnDrawOver runs after the children are drawn, so the divider paints on top of item
        /// content instead of under it.
        /// </summary>
        public override void OnDrawOver(Canvas canvas, RecyclerView parent, RecyclerView.State state)
        {
            if (_orientation == LinearLayoutOrientation.Vertical)            {
                // Vertical dividers span the parent's width inside its horizontal padding; for
                // example, width 1080 with 16 padding on each side gives left 16 and right 1064.
                var left = parent.PaddingLeft;
                var right = parent.Width - parent.PaddingRight;

                foreach (var childView in parent.Children())                {
                    // Children without RecyclerView layout params are skipped, because their
                    // margins cannot be read.
                    if (!(childView.LayoutParameters is RecyclerView.LayoutParams layoutParams))
                        continue;

                    // The strip starts just below the child's bottom margin and is as thick as the
                    // drawable's intrinsic height; for example, bottom 200, margin 8 and height 2
                    // give top 208 and bottom 210.
                    var top = childView.Bottom + layoutParams.BottomMargin;
                    var bottom = top + _divider.IntrinsicHeight;
                    Draw(canvas, left, top, right, bottom);
                }            }            else
            {
                // Horizontal dividers span the parent's height inside its vertical padding and
                // start after the child's right margin.
                var top = parent.PaddingTop;
                var bottom = parent.Height - parent.PaddingBottom;

                foreach (var childView in parent.Children())                {
                    if (!(childView.LayoutParameters is RecyclerView.LayoutParams layoutParams))
                        continue;

                    var left = childView.Right + layoutParams.RightMargin;
                    var right = left + _divider.IntrinsicHeight;
                    Draw(canvas, left, top, right, bottom);
                }            }        }

        /// <summary>
        /// Bounds are set right before each paint because one drawable instance is shared by all
        /// children.
        /// </summary>
        private void Draw(Canvas canvas, int left, int top, int right, int bottom)
        {
            _divider.SetBounds(left, top, right, bottom);
            _divider.Draw(canvas);
        }
    }

    /// <summary>
    /// Same behaviour as DividerItemDecoration: the theme divider is drawn after each child in the
    /// chosen orientation.
    /// </summary>
    public class DividerItemDecorationX : RecyclerView.ItemDecoration
    {
        private readonly Drawable _divider;
        private readonly LinearLayoutOrientation _orientation;

        public DividerItemDecorationX(
            Context context,
            LinearLayoutOrientation orientation = LinearLayoutOrientation.Vertical)
        {
            var styledAttributes = context.ObtainStyledAttributes(new[] {Android.Resource.Attribute.ListDivider});
            _divider = styledAttributes.GetDrawable(0);
            styledAttributes.Recycle();
            _orientation = orientation;
        }

        public override void OnDrawOver(Canvas canvas, RecyclerView parent, RecyclerView.State state)
        {
            if (_orientation == LinearLayoutOrientation.Vertical)            {
                var left = parent.PaddingLeft;
                var right = parent.Width - parent.PaddingRight;

                foreach (var childView in parent.Children())                {
                    if (!(childView.LayoutParameters is RecyclerView.LayoutParams layoutParams))
                        continue;

                    var top = childView.Bottom + layoutParams.BottomMargin;
                    var bottom = top + _divider.IntrinsicHeight;
                    Draw(canvas, left, top, right, bottom);
                }            }            else
            {
                var top = parent.PaddingTop;
                var bottom = parent.Height - parent.PaddingBottom;

                foreach (var childView in parent.Children())                {
                    if (!(childView.LayoutParameters is RecyclerView.LayoutParams layoutParams))
                        continue;

                    var left = childView.Right + layoutParams.RightMargin;
                    var right = left + _divider.IntrinsicHeight;
                    Draw(canvas, left, top, right, bottom);
                }            }        }

        private void Draw(Canvas canvas, int left, int top, int right, int bottom)
        {
            _divider.SetBounds(left, top, right, bottom);
            _divider.Draw(canvas);
        }
    }
}
