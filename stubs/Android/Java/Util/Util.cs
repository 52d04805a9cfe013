// Stand-in of Java.Util (+ .Concurrent, .Regex, .Zip) and Java.Text for the Android host stand-in:
// UUIDs, locales, the calendar, the blocking queue, Java regular expressions, CRC-32 and the
// decimal separator, with Java's behaviour.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading;

namespace Java.Util
{
    public sealed class UUID : Java.Lang.Object
    {
        readonly Guid value;
        UUID(Guid value) { this.value = value; }

        /// <summary>
        /// Only the 36-character hyphenated form parses in this stub; Java's fromString also
        /// accepts shorter hex groups between the four hyphens, such as 0-0-0-0-0.
        /// </summary>
        public static UUID FromString(string name) =>
            Guid.TryParseExact(name, "D", out var value) ? new UUID(value) : throw new Java.Lang.IllegalArgumentException("Invalid UUID string: " + name);

        /// <summary>Lower case, as Java writes it.</summary>
        public override string ToString() => value.ToString("D");
        public override bool Equals(object obj) => obj is UUID other && other.value == value;
        public override int GetHashCode() => value.GetHashCode();
    }

    public class Locale : Java.Lang.Object
    {
        /// <summary>
        /// A null language throws ArgumentNullException here, where Java throws
        /// NullPointerException.
        /// </summary>
        public Locale(string language) { Language = (language ?? throw new ArgumentNullException(nameof(language))).ToLowerInvariant(); }
        public string Language { get; }
        public override string ToString() => Language;
    }

    public enum CalendarField { Year = 1, Month = 2, DayOfMonth = 5 }

    /// <summary>A Gregorian calendar on the local date and time.</summary>
    public class Calendar : Java.Lang.Object
    {
        int year, month, day; // month 0-based, as in Java
        readonly TimeSpan time;

        Calendar(DateTime now) { year = now.Year; month = now.Month - 1; day = now.Day; time = now.TimeOfDay; }

        public static Calendar Instance => new Calendar(DateTime.Now);

        /// <summary>Sets a field; like Java's lenient calendar, a day past the month's end rolls into the next month.</summary>
        public void Set(CalendarField field, int value)
        {
            switch (field)
            {
                case CalendarField.Year: year = value; break;
                case CalendarField.Month: month = value; break;
                case CalendarField.DayOfMonth: day = value; break;
                default: throw new ArgumentOutOfRangeException(nameof(field));
            }
        }

        public int GetActualMaximum(CalendarField field)
        {
            var date = Normalized();
            switch (field)
            {
                case CalendarField.DayOfMonth: return DateTime.DaysInMonth(date.Year, date.Month);
                case CalendarField.Month: return 11;
                case CalendarField.Year: return 292278994;
                default: throw new ArgumentOutOfRangeException(nameof(field));
            }
        }

        /// <summary>
        /// Years outside 1 to 9999 throw ArgumentOutOfRangeException in this stub, since DateTime
        /// cannot hold them; Java's lenient calendar accepts far wider years.
        /// </summary>
        DateTime Normalized() => new DateTime(1, 1, 1).AddYears(year - 1).AddMonths(month).AddDays(day - 1).Add(time);
    }
}

namespace Java.Util.Concurrent
{
    /// <summary>A bounded first-in first-out queue: Put waits while it is full.</summary>
    public class ArrayBlockingQueue : Java.Lang.Object
    {
        readonly Queue<object> items = new Queue<object>();
        readonly int capacity;

        public ArrayBlockingQueue(int capacity)
        {
            if (capacity <= 0) throw new Java.Lang.IllegalArgumentException();
            this.capacity = capacity;
        }

        public void Put(object e)
        {
            if (e == null) throw new ArgumentNullException(nameof(e));
            lock (items)
            {
                while (items.Count >= capacity)
                    Monitor.Wait(items);
                // A byte[] handed to Java becomes a new Java array: the caller may reuse its own.
                items.Enqueue(e is byte[] bytes ? bytes.Clone() : e);
                Monitor.PulseAll(items);
            }
        }

        /// <summary>The head, or null when the queue is empty.</summary>
        public object Poll()
        {
            lock (items)
            {
                if (items.Count == 0) return null;
                var head = items.Dequeue();
                Monitor.PulseAll(items);
                return head;
            }
        }

        public int Size() { lock (items) return items.Count; }
    }
}

namespace Java.Util.Regex
{
    using System.Text.RegularExpressions;

    /// <summary>A Java pattern, translated to a .NET one (\Q...\E quoting).</summary>
    public sealed class Pattern : Java.Lang.Object
    {
        readonly System.Text.RegularExpressions.Regex regex;
        /// <summary>
        /// Only \Q...\E is rewritten and the rest goes to .NET as it is, so Java-only syntax such
        /// as possessive quantifiers fails with .NET's ArgumentException instead of Java's
        /// PatternSyntaxException.
        /// </summary>
        Pattern(string expression) { regex = new System.Text.RegularExpressions.Regex(Translate(expression)); }

        public static Pattern Compile(string regex) => new Pattern(regex);

        /// <summary>
        /// Null input matches as an empty string here; Java throws NullPointerException.
        /// </summary>
        public Matcher Matcher(Java.Lang.ICharSequence input) => new Matcher(regex, input?.ToString() ?? "");

        static string Translate(string expression)
        {
            var result = new StringBuilder();
            int i = 0;
            while (i < expression.Length)
            {
                if (expression[i] == '\\' && i + 1 < expression.Length && expression[i + 1] == 'Q')
                {
                    int end = expression.IndexOf("\\E", i + 2, StringComparison.Ordinal);
                    var quoted = end < 0 ? expression.Substring(i + 2) : expression.Substring(i + 2, end - i - 2);
                    result.Append(System.Text.RegularExpressions.Regex.Escape(quoted));
                    i = end < 0 ? expression.Length : end + 2;
                }
                else if (expression[i] == '\\' && i + 1 < expression.Length)
                {
                    result.Append(expression, i, 2);
                    i += 2;
                }
                else
                    result.Append(expression[i++]);
            }
            return result.ToString();
        }
    }

    public sealed class Matcher : Java.Lang.Object
    {
        readonly System.Text.RegularExpressions.Regex regex;
        readonly string input;
        Match match;

        internal Matcher(System.Text.RegularExpressions.Regex regex, string input) { this.regex = regex; this.input = input; }

        public bool Find()
        {
            match = match == null ? regex.Match(input) : match.NextMatch();
            return match.Success;
        }

        public int Start() => Current.Index;
        /// <summary>
        /// A group number the pattern lacks gives -1 here, where Java throws
        /// IndexOutOfBoundsException.
        /// </summary>
        public int Start(int group) => Current.Groups[group].Success ? Current.Groups[group].Index : -1;
        public int End() => Current.Index + Current.Length;
        public int End(int group) => Current.Groups[group].Success ? Current.Groups[group].Index + Current.Groups[group].Length : -1;

        /// <summary>
        /// Java throws IllegalStateException here; this stub throws InvalidOperationException.
        /// </summary>
        Match Current => match != null && match.Success ? match : throw new InvalidOperationException("No match available");
    }
}

namespace Java.Util.Zip
{
    public interface IChecksum
    {
        long Value { get; }
        void Update(byte[] b, int off, int len);
    }

    public class CRC32 : Java.Lang.Object, IChecksum
    {
        static readonly uint[] table = BuildTable();
        uint crc = 0xFFFFFFFF;

        public long Value => ~crc & 0xFFFFFFFFL;

        public void Update(byte[] b, int off, int len)
        {
            for (int i = off; i < off + len; i++)
                crc = table[(crc ^ b[i]) & 0xFF] ^ (crc >> 8);
        }

        static uint[] BuildTable()
        {
            var result = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                result[n] = c;
            }
            return result;
        }
    }
}

namespace Java.Text
{
    public class DecimalFormatSymbols : Java.Lang.Object
    {
        /// <summary>The symbols of the current locale.</summary>
        public DecimalFormatSymbols() { DecimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0]; }
        public char DecimalSeparator { get; }
    }
}
