// Stand-in of Android.Text for the Android host stand-in: spannable text (the characters and the
// spans set on them), HTML turned into plain text, and the text-change callbacks of text views.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Java.Lang;

namespace Android.Text
{
    /// <summary>
    /// Spannable text is kept as a plain string plus a list of spans, and HTML is reduced to text;
    /// spans are stored and looked up but never drawn.
    /// </summary>
    public enum SpanTypes { ExclusiveExclusive = 33 }

    public enum FromHtmlOptions { ModeLegacy = 0 }

    [Flags]
    public enum InputTypes { Null = 0 }

    public interface INoCopySpan { }

    public interface ISpanned : ICharSequence
    {
        Java.Lang.Object[] GetSpans(int start, int end, Class type);
        int GetSpanStart(Java.Lang.Object tag);
        int GetSpanEnd(Java.Lang.Object tag);
    }

    public interface ISpannable : ISpanned
    {
        void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags);
        void RemoveSpan(Java.Lang.Object what);
    }

    public interface IEditable : ISpannable { }

    public interface ITextWatcher : INoCopySpan
    {
        void AfterTextChanged(IEditable s);
        void BeforeTextChanged(ICharSequence s, int start, int count, int after);
        void OnTextChanged(ICharSequence s, int start, int before, int count);
    }

    public class SpannableString : Java.Lang.Object, ISpannable
    {
        readonly string text;
        readonly List<(Java.Lang.Object What, int Start, int End)> spans = new List<(Java.Lang.Object, int, int)>();

        public SpannableString(string source) { text = source ?? ""; }

        public SpannableString(ICharSequence source)
        {
            text = source?.ToString() ?? "";
            // Spans are copied only from another SpannableString, and watcher spans are copied
            // too. Android copies spans from any ISpanned and leaves out INoCopySpan ones.
            if (source is SpannableString other)
                spans.AddRange(other.spans);
        }

        public int Length() => text.Length;
        /// <summary>
        /// The result carries no spans, unlike Android, where a sub-sequence keeps the spans that
        /// fall inside its range.
        /// </summary>
        public ICharSequence SubSequenceFormatted(int start, int end) => new SpannableString(text.Substring(start, end - start));
        public override string ToString() => text;
        public IEnumerator<char> GetEnumerator() => text.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
        {
            if (start < 0 || end > text.Length || start > end)
                throw new IndexOutOfRangeException($"setSpan ({start} ... {end}) ends beyond length {text.Length}");
            RemoveSpan(what);
            spans.Add((what, start, end));
        }

        public void RemoveSpan(Java.Lang.Object what) => spans.RemoveAll(s => s.What == what);

        /// <summary>
        /// A span that only touches the query range at one end is returned here. Android leaves
        /// such a span out unless the span or the range is empty.
        /// </summary>
        public Java.Lang.Object[] GetSpans(int start, int end, Class type) =>
            spans.Where(s => s.Start <= end && s.End >= start && (type == null || type.Type.IsInstanceOfType(s.What))).Select(s => s.What).ToArray();

        public int GetSpanStart(Java.Lang.Object tag) => spans.Where(s => s.What == tag).Select(s => s.Start).DefaultIfEmpty(-1).First();
        public int GetSpanEnd(Java.Lang.Object tag) => spans.Where(s => s.What == tag).Select(s => s.End).DefaultIfEmpty(-1).First();
    }

    /// <summary>The text of an editable view as its watchers see it after a change.</summary>
    internal sealed class Editable : SpannableString, IEditable
    {
        internal Editable(ICharSequence source) : base(source) { }
    }

    public class SpannableFactory : Java.Lang.Object
    {
        public static SpannableFactory Instance { get; } = new SpannableFactory();
        public virtual ISpannable NewSpannable(ICharSequence source) => new SpannableString(source);
    }

    public static class Html
    {
        public static ISpanned FromHtml(string source) => FromHtml(source, FromHtmlOptions.ModeLegacy);

        /// <summary>The text of the HTML: line breaks for br and paragraphs, no tags, entities decoded.</summary>
        public static ISpanned FromHtml(string source, FromHtmlOptions flags)
        {
            var text = Regex.Replace(source ?? "", @"\s+", " ");
            text = Regex.Replace(text, @"<br\s*/?>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"</?(p|div)(\s[^>]*)?>", "\n\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<[^>]*>", "");
            return new SpannableString(WebUtility.HtmlDecode(text).Trim('\n'));
        }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int beforeCount, int afterCount) { Text = text; Start = start; BeforeCount = beforeCount; AfterCount = afterCount; }
        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(IEditable editable) { Editable = editable; }
        public IEditable Editable { get; }
    }
}

namespace Android.Text.Method
{
    public interface IMovementMethod { }

    public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
    {
        public LinkMovementMethod() { }
    }
}

namespace Android.Text.Style
{
    public abstract class CharacterStyle : Java.Lang.Object { }

    public abstract class ClickableSpan : CharacterStyle
    {
        public abstract void OnClick(Android.Views.View widget);
    }

    public class ForegroundColorSpan : CharacterStyle
    {
        public ForegroundColorSpan(Android.Graphics.Color color) { ForegroundColor = color.ToArgb(); }
        public int ForegroundColor { get; }
    }

    public class ImageSpan : CharacterStyle
    {
        public ImageSpan(Android.Graphics.Drawables.Drawable drawable) { Drawable = drawable; }
        public Android.Graphics.Drawables.Drawable Drawable { get; }
    }
}
