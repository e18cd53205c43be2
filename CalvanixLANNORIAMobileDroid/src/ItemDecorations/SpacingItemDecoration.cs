/*
 * Spaces RecyclerView items apart by setting item offsets only on the sides that face a
 * neighbouring item, so the list has no extra spacing before its first item or after its last. On
 * each layout pass GetItemOffsets reads the adapter's item count and the view's layout position,
 * then fills the leading and trailing edge of the offset rectangle along the chosen orientation.
 * SpacingItemDecorationX repeats the same logic.
 */
using Android.Graphics;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Calvanix.LANNORIA.Mobile.Droid.Extensions;

namespace Calvanix.LANNORIA.Mobile.Droid.ItemDecorations
{
    public class SpacingItemDecoration : RecyclerView.ItemDecoration
    {
        /// <summary>
        /// Raw offset applied to each inner side; the value is used as given, with no unit
        /// conversion here.
        /// </summary>
        private readonly int _spacing;
        private readonly LinearLayoutOrientation _orientation;

        public SpacingItemDecoration(
            int spacing = 8,
            LinearLayoutOrientation orientation = LinearLayoutOrientation.Vertical)
        {
            _spacing = spacing;
            _orientation = orientation;
        }

        public override void GetItemOffsets(Rect outRect, View view, RecyclerView parent, RecyclerView.State state)
        {
            var adapter = parent.GetAdapter();
            // With no adapter or no items there is nothing to space, and outRect keeps whatever
            // values it already had.
            if (adapter == null || adapter.ItemCount == 0)
                return;

            // The layout position is compared with ItemCount below to tell the first and last
            // items apart.
            var position = parent.GetChildLayoutPosition(view);

            switch (_orientation)            {
                case LinearLayoutOrientation.Vertical:
                    // With 3 items and spacing 8, position 0 gets bottom 8, position 1 gets top 8
                    // and bottom 8, and position 2 gets top 8, so adjacent items end up 16 apart.
                    if (position != 0)
                        outRect.Top = _spacing;
                    if (position != adapter.ItemCount - 1)
                        outRect.Bottom = _spacing;
                    break;
                case LinearLayoutOrientation.Horizontal:
                    // Horizontal lists use left and right in the same way, leaving the outer edges
                    // of the first and last items without an offset.
                    if (position != 0)
                        outRect.Left = _spacing;
                    if (position != adapter.ItemCount - 1)
                        outRect.Right = _spacing;
                    break;
            }        }
    }

    /// <summary>
    /// Same behaviour as SpacingItemDecoration: the spacing goes only on sides that face another
    /// item.
    /// </summary>
    public class SpacingItemDecorationX : RecyclerView.ItemDecoration
    {
        private readonly int _spacing;
        private readonly LinearLayoutOrientation _orientation;

        public SpacingItemDecorationX(
            int spacing = 8,
            LinearLayoutOrientation orientation = LinearLayoutOrientation.Vertical)
        {
            _spacing = spacing;
            _orientation = orientation;
        }

        public override void GetItemOffsets(Rect outRect, View view, RecyclerView parent, RecyclerView.State state)
        {
            var adapter = parent.GetAdapter();
            if (adapter == null || adapter.ItemCount == 0)
                return;

            var position = parent.GetChildLayoutPosition(view);

            switch (_orientation)            {
                case LinearLayoutOrientation.Vertical:
                    if (position != 0)
                        outRect.Top = _spacing;
                    if (position != adapter.ItemCount - 1)
                        outRect.Bottom = _spacing;
                    break;
                case LinearLayoutOrientation.Horizontal:
                    if (position != 0)
                        outRect.Left = _spacing;
                    if (position != adapter.ItemCount - 1)
                        outRect.Right = _spacing;
                    break;
            }        }
    }
}
