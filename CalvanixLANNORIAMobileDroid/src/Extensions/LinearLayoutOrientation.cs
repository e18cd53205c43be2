/*
 * List orientation choice passed along with adapters to SetAdapter calls.
 */
namespace Calvanix.LANNORIA.Mobile.Droid.Extensions
{
    public enum LinearLayoutOrientation
    {
        Horizontal = 0,
        Vertical = 1
    }
}
