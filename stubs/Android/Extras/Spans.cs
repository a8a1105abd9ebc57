// Stand-in for Android.Text's spannable strings, the Android.Text.Style spans and LinkMovementMethod (Mono.Android):
// text with marks (colour, typeface, size, underline, image, clickable) over ranges of it. The device taps a text view's
// ClickableSpan when the view's movement method is LinkMovementMethod.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Text
{
    [Flags]
    public enum SpanTypes
    {
        ExclusiveExclusive = 33
    }

    /// <summary>Text with spans set over ranges of it.</summary>
    public partial interface ISpanned : Java.Lang.ICharSequence
    {
        Java.Lang.Object[] GetSpans(int start, int end, Type kind);
        int GetSpanStart(Java.Lang.Object what);
        int GetSpanEnd(Java.Lang.Object what);
    }

    // the span bookkeeping shared by SpannableString and SpannableStringBuilder
    internal sealed class SpanList
    {
        internal sealed class Span
        {
            public Java.Lang.Object What;
            public int Start;
            public int End;
        }

        internal readonly List<Span> Spans = new List<Span>();

        public void Set(Java.Lang.Object what, int start, int end, int length)
        {
            if (start < 0 || end < start || end > length)
            {
                // Android throws an IndexOutOfBoundsException from Java for a bad range, not a
                // .NET IndexOutOfRangeException as here.
                throw new IndexOutOfRangeException("setSpan (" + start + " ... " + end + ") ends beyond length " + length);
            }
            Spans.RemoveAll(s => s.What == what);
            Spans.Add(new Span { What = what, Start = start, End = end });
        }

        public Java.Lang.Object[] Get(int start, int end, Type kind)
            => Spans.Where(s => s.Start <= end && s.End >= start && (kind == null || kind.IsInstanceOfType(s.What))).Select(s => s.What).ToArray();

        public int StartOf(Java.Lang.Object what) => Spans.FirstOrDefault(s => s.What == what)?.Start ?? -1;

        public int EndOf(Java.Lang.Object what) => Spans.FirstOrDefault(s => s.What == what)?.End ?? -1;

        // text [start, end) was deleted: spans inside it go, later ones move back
        public void Delete(int start, int end)
        {
            int removed = end - start;
            Spans.RemoveAll(s => s.Start >= start && s.End <= end && s.End > s.Start);
            foreach (var s in Spans)
            {
                s.Start = s.Start >= end ? s.Start - removed : Math.Min(s.Start, start);
                s.End = s.End >= end ? s.End - removed : Math.Min(s.End, start);
            }
        }
    }

    public partial class SpannableString : Java.Lang.Object, ISpanned
    {
        private readonly string text;
        private readonly SpanList spans = new SpanList();

        public SpannableString(string source)
        {
            text = source ?? "";
        }

        /// <summary>
        /// The flags are ignored, so every span is handled alike; Android uses them to decide how a
        /// span grows or goes when text at its edges changes.
        /// </summary>
        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags) => spans.Set(what, start, end, text.Length);
        public Java.Lang.Object[] GetSpans(int start, int end, Type kind) => spans.Get(start, end, kind);
        public int GetSpanStart(Java.Lang.Object what) => spans.StartOf(what);
        public int GetSpanEnd(Java.Lang.Object what) => spans.EndOf(what);
        public override string ToString() => text;
    }

    public partial class SpannableStringBuilder : Java.Lang.Object, ISpanned
    {
        private readonly System.Text.StringBuilder text = new System.Text.StringBuilder();
        private readonly SpanList spans = new SpanList();

        public SpannableStringBuilder() { }

        public SpannableStringBuilder Append(string text)
        {
            this.text.Append(text);
            return this;
        }

        public SpannableStringBuilder Delete(int start, int end)
        {
            text.Remove(start, end - start);
            spans.Delete(start, end);
            return this;
        }

        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags) => spans.Set(what, start, end, text.Length);
        public Java.Lang.Object[] GetSpans(int start, int end, Type kind) => spans.Get(start, end, kind);
        public int GetSpanStart(Java.Lang.Object what) => spans.StartOf(what);
        public int GetSpanEnd(Java.Lang.Object what) => spans.EndOf(what);
        public override string ToString() => text.ToString();
    }
}

namespace Android.Text.Style
{
    public abstract partial class ClickableSpan : Java.Lang.Object
    {
        public abstract void OnClick(Android.Views.View widget);
    }

    public partial class ForegroundColorSpan : Java.Lang.Object
    {
        /// <summary>
        /// The colour is dropped, so the span marks its range but carries no colour, unlike
        /// Android's, which keeps and paints it.
        /// </summary>
        public ForegroundColorSpan(Android.Graphics.Color color) { }
    }

    public partial class TypefaceSpan : Java.Lang.Object
    {
        public TypefaceSpan(Android.Graphics.Typeface typeface) { }
        public TypefaceSpan(string family) { }

        public virtual void UpdateDrawState(Android.Text.TextPaint ds) { }
        public virtual void UpdateMeasureState(Android.Text.TextPaint paint) { }
    }

    public partial class UnderlineSpan : Java.Lang.Object
    {
        public UnderlineSpan() { }
    }

    public enum SpanAlign
    {
        Baseline = 1,
        Center = 2
    }

    /// <summary>A drawable in the text in place of the characters it spans.</summary>
    public partial class ImageSpan : Java.Lang.Object
    {
        /// <summary>
        /// The resource and alignment are dropped here, so no drawable is loaded, unlike Android's
        /// ImageSpan.
        /// </summary>
        public ImageSpan(Android.Content.Context context, int resourceId, SpanAlign verticalAlignment) { }
    }

    public partial class AbsoluteSizeSpan : Java.Lang.Object
    {
        /// <summary>
        /// The size and its unit are dropped, while Android's span keeps and applies them.
        /// </summary>
        public AbsoluteSizeSpan(int size, bool dip) { }
    }
}

namespace Android.Text.Method
{
    public partial interface IMovementMethod { }

    /// <summary>Makes the ClickableSpans of a text view answer taps.</summary>
    public partial class LinkMovementMethod : Java.Lang.Object, IMovementMethod
    {
        private static readonly LinkMovementMethod instance = new LinkMovementMethod();

        private LinkMovementMethod() { }

        public static IMovementMethod Instance => instance;
    }
}
