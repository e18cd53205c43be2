/*
 * Separator styles for RecyclerView items: none, a line, or a space.
 */
namespace Calvanix.LANNORIA.Mobile.Droid.Extensions
{
    public enum ItemDecorationType
    {
        None = 0,
        Line = 1,
        Space = 2
    }
}
