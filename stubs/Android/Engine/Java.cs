// Stand-in for Mono.Android's Java.Lang/Java.IO/Android.Runtime extras: boxed values, Class, CharSequence, JavaCast.
using System;
using System.Collections.Generic;

namespace Java.Lang
{
    public partial class Object
    {
        /// <summary>The .NET value a boxed Java object stands for (Integer, String...).</summary>
        internal object Value;

        public Class Class => Class.FromType(GetType());

        public override string ToString() => Value?.ToString() ?? base.ToString();

        public static implicit operator Object(int value) => new Object { Value = value };
        public static implicit operator Object(long value) => new Object { Value = value };
        public static implicit operator Object(bool value) => new Object { Value = value };
        public static implicit operator Object(float value) => new Object { Value = value };
        public static implicit operator Object(double value) => new Object { Value = value };
        public static implicit operator Object(string value) => value == null ? null : new String(value);
        public static explicit operator int(Object value) => Convert.ToInt32(value.Value);
        public static explicit operator long(Object value) => Convert.ToInt64(value.Value);
        public static explicit operator float(Object value) => Convert.ToSingle(value.Value);
        public static explicit operator double(Object value) => Convert.ToDouble(value.Value);
        public static explicit operator bool(Object value) => Convert.ToBoolean(value.Value);
        public static explicit operator string(Object value) => value?.ToString();

        /// <summary>Boxes any .NET value the way Mono.Android hands it to Java.</summary>
        public static Object Wrap(object value) => value == null ? null : value as Object ?? (value is string s ? new String(s) : new Object { Value = value });

        public virtual bool Equals(Object other) => Equals((object)other);
        public override bool Equals(object obj) => Value != null && obj is Object o ? Equals(Value, o.Value) : base.Equals(obj);
        public override int GetHashCode() => Value?.GetHashCode() ?? base.GetHashCode();
    }

    public interface ICharSequence : Android.Runtime.IJavaObject
    {
        int Length();
        char CharAt(int index);
        ICharSequence SubSequenceFormatted(int start, int end);
    }

    public sealed class String : Object, ICharSequence
    {
        public String(string value) { Value = value ?? ""; }
        public int Length() => ((string)Value).Length;
        public char CharAt(int index) => ((string)Value)[index];
        public ICharSequence SubSequenceFormatted(int start, int end) => new String(((string)Value).Substring(start, end - start));
    }

    public sealed class Class : Object
    {
        private static readonly Dictionary<Type, Class> classes = new Dictionary<Type, Class>();
        public Type Type { get; private set; }
        /// <summary>
        /// The .NET full name, such as Java.Lang.String, unlike Java's Class.getName, which gives
        /// the Java name, such as java.lang.String.
        /// </summary>
        public string Name => Type.FullName;

        public static Class FromType(Type type)
        {
            lock (classes)
            {
                if (!classes.TryGetValue(type, out var c))
                    classes[type] = c = new Class { Type = type };
                return c;
            }
        }
    }

    public static class JavaSystem
    {
        public static long CurrentTimeMillis() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }

    public class IllegalStateException : RuntimeException
    {
        public IllegalStateException() { }
        public IllegalStateException(string message) : base(message) { }
    }

    public class IndexOutOfBoundsException : RuntimeException
    {
        public IndexOutOfBoundsException() { }
        public IndexOutOfBoundsException(string message) : base(message) { }
    }

    public static class Character
    {
        public static bool IsWhitespace(char ch) => char.IsWhiteSpace(ch);
    }

    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException() { }
        public IllegalArgumentException(string message) : base(message) { }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { AbsolutePath = System.IO.Path.GetFullPath(path); }
        public string AbsolutePath { get; }
        /// <summary>
        /// Java's File.toString gives the path as it was given; this stub gives the absolute path
        /// resolved at construction.
        /// </summary>
        public override string ToString() => AbsolutePath;
    }
}

namespace Android.Runtime
{
    public static class Extensions
    {
        /// <summary>
        /// A plain C# cast, which throws InvalidCastException when the object's .NET type lacks the
        /// interface; Mono.Android's JavaCast checks the Java-side type and can make a new wrapper
        /// for it.
        /// </summary>
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject => (TResult)instance;
    }
}

namespace Java.Interop
{
    /// <summary>Marks a method to be exported to Java under a name (nothing is exported here).</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute() { }
        public ExportAttribute(string name) { Name = name; }
        public string Name { get; }
    }
}
