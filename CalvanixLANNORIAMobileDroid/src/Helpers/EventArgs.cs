/*
 * Generic EventArgs subclasses that carry one, two or three typed values in settable properties,
 * so events can pass data without a dedicated argument class.
 */
using System;

namespace Calvanix.LANNORIA.Mobile.Droid.Helpers
{
    public class EventArgs<T> : EventArgs
    {
        public T Value { get; set; }
    }

    public class EventArgs<T1, T2> : EventArgs
    {
        public T1 Value1 { get; set; }
        public T2 Value2 { get; set; }
    }

    public class EventArgs<T1, T2, T3> : EventArgs
    {
        public T1 Value1 { get; set; }
        public T2 Value2 { get; set; }
        public T3 Value3 { get; set; }
    }
}
