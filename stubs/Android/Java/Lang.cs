// Stand-in for the Java runtime classes of Mono.Android (java.lang): plain .NET objects, no JVM.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Android.Runtime
{
    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    public enum JniHandleOwnership { DoNotTransfer, TransferLocalRef, TransferGlobalRef }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }
        /// <summary>
        /// Signature and connector are dropped, while the runtime's attribute keeps them as
        /// properties.
        /// </summary>
        public RegisterAttribute(string name, string signature, string connector) { Name = name; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers { get; set; }
    }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(System.Exception exception) { Exception = exception; }
        public System.Exception Exception { get; }
        public bool Handled { get; set; }
    }

    public static class AndroidEnvironment
    {
        /// <summary>Raised for an exception no code caught on the UI thread; a handler can mark it handled.</summary>
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        /// <summary>Offers the exception to the handlers; returns whether one handled it.</summary>
        internal static bool Raise(System.Exception exception)
        {
            var handler = UnhandledExceptionRaiser;
            if (handler == null)
            {
                return false;
            }
            var args = new RaiseThrowableEventArgs(exception);
            handler(null, args);
            return args.Handled;
        }
    }

    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }

    /// <summary>A Java list as the runtime marshals it.</summary>
    public class JavaList<T> : List<T>, IJavaObject
    {
        public IntPtr Handle => IntPtr.Zero;
        public void Dispose() { }
    }

    /// <summary>A typed Java map as the runtime marshals it.</summary>
    public class JavaDictionary<K, V> : Dictionary<K, V>, IJavaObject
    {
        public IntPtr Handle => IntPtr.Zero;
        public void Dispose() { }
    }

    /// <summary>A Java map as the runtime marshals it: keys and values are Java objects.</summary>
    public class JavaDictionary : Java.Lang.Object
    {
        private readonly Dictionary<object, object> entries = new Dictionary<object, object>();
        public ICollection<object> Keys => entries.Keys;
        public object this[object key] { get => entries.TryGetValue(key, out var v) ? v : null; set => entries[key] = value; }
    }
}

namespace Java.Lang
{
    public class Object : Android.Runtime.IJavaObject
    {
        public Object() { }
        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { }

        /// <summary>
        /// Handle is always zero and Dispose does nothing, since no Java peer stands behind these
        /// objects.
        /// </summary>
        public IntPtr Handle => IntPtr.Zero;

        public virtual void Dispose() { }

        /// <summary>
        /// A failed cast gives null here, whereas the runtime's JavaCast throws
        /// InvalidCastException.
        /// </summary>
        public T JavaCast<T>() where T : class => this as T;

        /// <summary>The object's class.</summary>
        public Class Class => Class.FromType(GetType());

        public static implicit operator Object(bool value) => new Boolean(value);
        public static implicit operator Object(int value) => new Integer(value);
        public static implicit operator Object(long value) => new Long(value);
        public static implicit operator Object(float value) => new Float(value);
        public static implicit operator Object(double value) => new Double(value);
        public static implicit operator Object(string value) => value == null ? null : new String(value);

        public static explicit operator bool(Object value) => ((Boolean)value).BooleanValue();
        public static explicit operator int(Object value) => ((Number)value).IntValue();
        public static explicit operator long(Object value) => ((Number)value).LongValue();
        public static explicit operator float(Object value) => ((Number)value).FloatValue();
        public static explicit operator double(Object value) => ((Number)value).DoubleValue();
        public static explicit operator string(Object value) => value?.ToString();
    }

    public interface IRunnable : Android.Runtime.IJavaObject
    {
        void Run();
    }

    public sealed class Runnable : Object, IRunnable
    {
        private readonly Action action;
        public Runnable(Action action) { this.action = action; }
        public void Run() => action();
    }

    public interface ICharSequence : Android.Runtime.IJavaObject, IEnumerable<char>
    {
        int Length();
        char CharAt(int index);
        string ToString();
    }

    public sealed class String : Object, ICharSequence
    {
        private readonly string value;
        public String(string value) { this.value = value ?? string.Empty; }
        public int Length() => value.Length;
        public char CharAt(int index) => value[index];
        public override string ToString() => value;
        public static string Format(string format, params Object[] args) => JavaFormat.Format(format, args);
        public override bool Equals(object obj) => obj is String s && s.value == value;
        public override int GetHashCode() => value.GetHashCode();
        public IEnumerator<char> GetEnumerator() => value.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => value.GetEnumerator();
    }

    public abstract class Number : Object
    {
        public abstract double DoubleValue();
        /// <summary>
        /// C# leaves a cast of NaN or an out-of-range double unspecified, while Java gives 0 or the
        /// type's bound; Float and Double rely on these defaults.
        /// </summary>
        public virtual int IntValue() => (int)DoubleValue();
        public virtual long LongValue() => (long)DoubleValue();
        public virtual float FloatValue() => (float)DoubleValue();
        /// <summary>
        /// Float and Double print through this, so new Float(0.1f) gives 0.10000000149011612 and
        /// new Double(1.0) gives 1, where Java prints 0.1 and 1.0.
        /// </summary>
        public override string ToString() => DoubleValue().ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public sealed class Integer : Number
    {
        private readonly int value;
        public Integer(int value) { this.value = value; }
        public override double DoubleValue() => value;
        public override int IntValue() => value;
        public override long LongValue() => value;
        public override string ToString() => value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        public override bool Equals(object obj) => obj is Integer i && i.value == value;
        public override int GetHashCode() => value;
    }

    public sealed class Long : Number
    {
        private readonly long value;
        public Long(long value) { this.value = value; }
        public override double DoubleValue() => value;
        public override int IntValue() => (int)value;
        public override long LongValue() => value;
        public override string ToString() => value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        public override bool Equals(object obj) => obj is Long l && l.value == value;
        public override int GetHashCode() => value.GetHashCode();
    }

    /// <summary>
    /// Float and Double keep reference equality, unlike Java's Float and Double, which compare
    /// values.
    /// </summary>
    public sealed class Float : Number
    {
        private readonly float value;
        public Float(float value) { this.value = value; }
        public override double DoubleValue() => value;
        public override float FloatValue() => value;
    }

    public sealed class Double : Number
    {
        private readonly double value;
        public Double(double value) { this.value = value; }
        public override double DoubleValue() => value;
    }

    public sealed class Boolean : Object
    {
        private readonly bool value;
        public Boolean(bool value) { this.value = value; }
        public bool BooleanValue() => value;
        public override string ToString() => value ? "true" : "false";
        public override bool Equals(object obj) => obj is Boolean b && b.value == value;
        public override int GetHashCode() => value.GetHashCode();
    }

    public class Throwable : System.Exception, Android.Runtime.IJavaObject
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
        public Throwable(string message, System.Exception inner) : base(message, inner) { }
        public IntPtr Handle => IntPtr.Zero;
        public void Dispose() { }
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

    public class IllegalStateException : RuntimeException
    {
        public IllegalStateException() { }
        public IllegalStateException(string message) : base(message) { }
    }

    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException() { }
        public IllegalArgumentException(string message) : base(message) { }
    }

    public class ClassCastException : RuntimeException
    {
        public ClassCastException(string message) : base(message) { }
    }

    public class NullPointerException : RuntimeException
    {
        public NullPointerException() { }
        public NullPointerException(string message) : base(message) { }
    }

    public class UnsupportedOperationException : RuntimeException
    {
        public UnsupportedOperationException() { }
        public UnsupportedOperationException(string message) : base(message) { }
    }

    public class ReflectiveOperationException : Exception
    {
        public ReflectiveOperationException() { }
        public ReflectiveOperationException(string message) : base(message) { }
    }

    public class NoSuchFieldException : ReflectiveOperationException
    {
        public NoSuchFieldException(string message) : base(message) { }
    }

    public class Error : Throwable
    {
        public Error() { }
        public Error(string message) : base(message) { }
    }

    public class LinkageError : Error
    {
        public LinkageError() { }
        public LinkageError(string message) : base(message) { }
    }

    public class SecurityException : RuntimeException
    {
        public SecurityException() { }
        public SecurityException(string message) : base(message) { }
    }
}

namespace Java.Util
{
    public interface ICollection : Android.Runtime.IJavaObject, IEnumerable
    {
        int Size();
    }

    public interface IMap : Android.Runtime.IJavaObject
    {
        ICollection KeySet();
        Java.Lang.Object Get(Java.Lang.Object key);
    }
}

namespace Java.Net
{
    public class UnknownHostException : Java.IO.IOException
    {
        public UnknownHostException() { }
        public UnknownHostException(string message) : base(message) { }
    }
}
