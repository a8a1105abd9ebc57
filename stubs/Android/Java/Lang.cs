// Stand-in for Mono.Android (Java.Lang): the Java object root with Xamarin's boxing conversions
// (int/long/string <-> Java.Lang.Object), the boxed String/Integer/Long and Runnable.
using System;

namespace Java.Lang
{
    public partial class Object
    {
        public static implicit operator Object(int value) => new Integer(value);
        public static implicit operator Object(long value) => new Long(value);
        public static implicit operator Object(string value) => value == null ? null : new String(value);

        // As in Xamarin (Convert.ToInt32/ToInt64 of the boxed value): null gives 0.
        public static explicit operator int(Object value) => value == null ? 0 : value is Number number ? number.IntValue() : throw new InvalidCastException(value.GetType().Name + " is not a java.lang.Number");
        public static explicit operator long(Object value) => value == null ? 0 : value is Number number ? number.LongValue() : throw new InvalidCastException(value.GetType().Name + " is not a java.lang.Number");
    }

    public partial interface ICharSequence { }

    public partial interface IRunnable
    {
        void Run();
    }

    public abstract partial class Number : Object
    {
        public abstract int IntValue();
        public abstract long LongValue();
    }

    public sealed partial class Integer : Number
    {
        readonly int value;
        public Integer(int value) { this.value = value; }
        public override int IntValue() => value;
        public override long LongValue() => value;
        /// <summary>
        /// Unlike Java, where an Integer equals only another Integer, any Number of the same value
        /// matches here, so Integer(1) equals Long(1).
        /// </summary>
        public override bool Equals(object obj) => obj is Number number && number.LongValue() == value;
        public override int GetHashCode() => value.GetHashCode();
        public override string ToString() => value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public sealed partial class Long : Number
    {
        readonly long value;
        public Long(long value) { this.value = value; }
        public override int IntValue() => (int)value;
        public override long LongValue() => value;
        /// <summary>
        /// As with Integer, any Number of the same value matches, while Java's Long equals only
        /// another Long.
        /// </summary>
        public override bool Equals(object obj) => obj is Number number && number.LongValue() == value;
        public override int GetHashCode() => value.GetHashCode();
        public override string ToString() => value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public sealed partial class String : Object, ICharSequence
    {
        readonly string value;
        public String(string value) { this.value = value ?? ""; }
        public override bool Equals(object obj) => obj is String other && other.value == value;
        public override int GetHashCode() => value.GetHashCode();
        public override string ToString() => value;
    }

    public sealed partial class Runnable : Object, IRunnable
    {
        readonly Action handler;
        public Runnable(Action handler) { this.handler = handler; }
        public void Run() => handler?.Invoke();
    }
}

namespace Java.Util
{
    // Only imported by the project (`using Java.Util;`); the namespace needs a type to exist.
    public static partial class Objects { }
}

namespace Java.Security
{
    // Only imported by the project (`using Java.Security;`).
    public abstract partial class MessageDigest : Java.Lang.Object { }
}
