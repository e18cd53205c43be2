/*
 * Wraps a value of any type in a Java.Lang.Object subclass for APIs that take Java objects.
 */
using Java.Lang;

namespace Calvanix.LANNORIA.Mobile.Droid.Helpers
{
    public class JavaObject<T> : Object
    {
        public T Value { get; set; }
    }
}
