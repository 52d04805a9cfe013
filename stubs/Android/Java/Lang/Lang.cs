// Stand-in of Java.Lang for the Android host stand-in: the char sequence interface the text
// widgets use, boxed numbers, Class, Runtime and the exceptions the code throws or catches.
using System;
using System.Collections;
using System.Collections.Generic;
using Android.Runtime;

namespace Java.Lang
{
    public interface ICharSequence : IEnumerable<char>
    {
        int Length();
        ICharSequence SubSequenceFormatted(int start, int end);
        string ToString();
    }

    public static class ICharSequenceExtensions
    {
        public static string SubSequence(this ICharSequence self, int start, int end) => self?.SubSequenceFormatted(start, end)?.ToString();
    }

    // The boxing conversions of Xamarin's Java.Lang.Object (an int tag becomes a java.lang.Integer).
    public partial class Object
    {
        public static implicit operator Object(int value) => new Integer(value);
        public static explicit operator int(Object value) => ((Integer)value).IntValue();
    }

    public sealed class String : Object, ICharSequence
    {
        readonly string value;
        public String(string value) { this.value = value ?? ""; }
        public int Length() => value.Length;
        public ICharSequence SubSequenceFormatted(int start, int end) => new String(value.Substring(start, end - start));
        public override string ToString() => value;
        public IEnumerator<char> GetEnumerator() => value.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class Class : Object
    {
        Class(System.Type type) { Type = type; }
        internal System.Type Type { get; }
        public static Class FromType(System.Type type) => new Class(type);
    }

    public sealed class Integer : Object
    {
        readonly int value;
        public Integer(int value) { this.value = value; }
        public int IntValue() => value;
        public static int ParseInt(string s) => int.TryParse(s, System.Globalization.NumberStyles.AllowLeadingSign, System.Globalization.CultureInfo.InvariantCulture, out var v)
            ? v : throw new NumberFormatException("For input string: \"" + s + "\"");
        public override string ToString() => value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public sealed class Float : Object
    {
        readonly float value;
        public Float(float value) { this.value = value; }
        public float FloatValue() => value;
        /// <summary>
        /// This uses .NET formatting, so 1f gives "1" where Java's Float.toString gives "1.0".
        /// </summary>
        public override string ToString() => value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public class Runtime : Object
    {
        static readonly Runtime runtime = new Runtime();
        Runtime() { }
        public static Runtime GetRuntime() => runtime;
        /// <summary>
        /// This runs the .NET garbage collector, while java.lang.Runtime.gc asks the Java VM to
        /// collect.
        /// </summary>
        public void Gc() => GC.Collect();
    }

    public class RuntimeException : Exception
    {
        public RuntimeException() { }
        public RuntimeException(string message) : base(message) { }
    }

    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException() { }
        public IllegalArgumentException(string message) : base(message) { }
    }

    public class IllegalStateException : RuntimeException
    {
        public IllegalStateException(string message) : base(message) { }
    }

    public class ClassCastException : RuntimeException
    {
        public ClassCastException(string message) : base(message) { }
    }

    public class NumberFormatException : IllegalArgumentException
    {
        public NumberFormatException(string message) : base(message) { }
    }

    public class Error : Throwable { }

    public class OutOfMemoryError : Error { }
}
