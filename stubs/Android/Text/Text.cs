// Stand-in for Mono.Android (Android.Text core: ITextWatcher, IEditable, text-change event args, InputTypes,
// TextPaint, input filters; Android.Text.Method: IKeyListener, DigitsKeyListener, IMovementMethod).
using System;

namespace Android.Text
{
    public partial interface ITextWatcher
    {
        void AfterTextChanged(IEditable s);
        void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after);
        void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count);
    }

    /// <summary>Text that can be changed in place (a text view's own text: changes show and notify its watchers).</summary>
    public partial interface IEditable : Java.Lang.ICharSequence
    {
        int Length();
        IEditable Append(char text);
        IEditable Insert(int where, string text, int start, int end);
    }

    public partial class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(int beforeCount, int afterCount)
        {
            BeforeCount = beforeCount;
            AfterCount = afterCount;
        }

        public int BeforeCount { get; }
        public int AfterCount { get; }
    }

    [Flags]
    public enum InputTypes
    {
        Null = 0,
        ClassText = 1,
        ClassNumber = 2,
        ClassPhone = 3,
        ClassDatetime = 4,
        NumberVariationPassword = 16,
        DatetimeVariationDate = 16,
        TextVariationEmailAddress = 32,
        TextVariationPassword = 128,
        TextVariationVisiblePassword = 144,
        NumberFlagDecimal = 8192,
        TextFlagCapWords = 8192,
        TextFlagMultiLine = 131072,
    }

    public partial class TextPaint : Android.Graphics.Paint
    {
    }

    public partial interface IInputFilter
    {
        /// <summary>What to put instead of <paramref name="source"/> when it replaces dest[dstart..dend]; null keeps it.</summary>
        string Filter(string source, string dest, int dstart, int dend);
    }

    public partial class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
    {
        public InputFilterLengthFilter(int max) { Max = max; }

        public int Max { get; }

        public string Filter(string source, string dest, int dstart, int dend)
        {
            var keep = Max - (dest.Length - (dend - dstart));
            if (keep >= source.Length)
                return null;
            // Android also steps back one char so a surrogate pair is never split; this stub may
            // cut between them.
            return keep <= 0 ? "" : source.Substring(0, keep);
        }
    }
}

namespace Android.Text.Method
{
    public partial interface IMovementMethod { }

    public partial interface IKeyListener { }

    /// <summary>Lets only the given characters be typed.</summary>
    public partial class DigitsKeyListener : Java.Lang.Object, IKeyListener
    {
        /// <summary>
        /// The accepted characters are ignored in this stub, so any character can be typed; Android
        /// rejects the rest.
        /// </summary>
        DigitsKeyListener(string accepted) { }

        public static DigitsKeyListener GetInstance(string accepted) => new DigitsKeyListener(accepted);
    }
}
