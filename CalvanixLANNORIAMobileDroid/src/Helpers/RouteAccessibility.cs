/*
 * Route access levels: Always is 0, UserOnly is 1, and GuestOnly is explicitly 3.
 */
namespace Calvanix.LANNORIA.Mobile.Droid.Helpers
{
    public enum RouteAccessibility
    {
        Always,
        UserOnly,
        GuestOnly = 3
    }
}
