// Stand-in for Mono.Android's Java.Lang and Java.Net base types: peers of Java objects and the Java exceptions the code catches.
using System;
using Android.Runtime;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers { get; set; }
        public bool Conditional { get; set; }
    }
}

namespace Java.Lang
{
    public partial class Object : IJavaObject
    {
        public Object() { }
        /// <summary>
        /// Both constructors ignore their arguments, Handle is always IntPtr.Zero and Dispose does
        /// nothing in this stub, so no Java peer is ever made; in Mono.Android, Handle gives the
        /// object's JNI reference.
        /// </summary>
        public Object(IntPtr handle, JniHandleOwnership transfer) { }
        public IntPtr Handle => IntPtr.Zero;
        public virtual void Dispose() { }
    }

    public class Throwable : System.Exception
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
        public Throwable(string message, System.Exception inner) : base(message, inner) { }
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException() { }
        public RuntimeException(string message) : base(message) { }
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException() { }
        public IOException(string message) : base(message) { }
    }
}

namespace Java.Net
{
    public class UnknownHostException : Java.IO.IOException
    {
        public UnknownHostException() { }
        public UnknownHostException(string message) : base(message) { }
    }

    public class SocketTimeoutException : Java.IO.IOException
    {
        public SocketTimeoutException() { }
        public SocketTimeoutException(string message) : base(message) { }
    }
}
