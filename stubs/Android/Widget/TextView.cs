// Stand-in for Mono.Android (Android.Widget.TextView, EditText, Button): text with change events and watchers
// (fired on every change, as on Android), input type, key listener, filters, editor actions.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
    public partial class TextView : View
    {
        string text = "";
        Java.Lang.ICharSequence formatted;
        readonly List<ITextWatcher> watchers = new List<ITextWatcher>();
        IInputFilter[] filters = Array.Empty<IInputFilter>();
        Editable editable;

        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public enum BufferType
        {
            /// <summary>
            /// Only Spannable is defined here. Android's BufferType also has Normal and Editable.
            /// </summary>
            Spannable = 1,
        }

        public string Text
        {
            get => text;
            set => Replace(0, text.Length, value ?? "", null);
        }

        /// <summary>The text with its styling (the spannable set with SetText/TextFormatted, else the plain text).</summary>
        public Java.Lang.ICharSequence TextFormatted
        {
            get => formatted ?? new Java.Lang.String(text);
            set => Replace(0, text.Length, value?.ToString() ?? "", value);
        }

        public void SetText(Java.Lang.ICharSequence text, BufferType type) => TextFormatted = text;

        public Typeface Typeface { get; set; } = Typeface.Default;
        public GravityFlags Gravity { get; set; } = GravityFlags.Top | GravityFlags.Start;
        public PaintFlags PaintFlags { get; set; }
        public Android.Text.Method.IMovementMethod MovementMethod { get; set; }
        public Android.Text.Method.IKeyListener KeyListener { get; set; }
        public InputTypes InputType { get; set; }
        public int MinHeight { get; private set; }

        /// <summary>
        /// This and the setters below for size, caps, min width and single line have empty bodies
        /// and change nothing, unlike Android's TextView.
        /// </summary>
        public void SetTextColor(Color color) { }
        public void SetTextSize(ComplexUnitType unit, float size) { }
        public void SetAllCaps(bool allCaps) { }
        public void SetMinHeight(int minHeight) => MinHeight = minHeight;
        public void SetMinWidth(int minWidth) { }
        public void SetSingleLine(bool singleLine) { }

        public void SetFilters(IInputFilter[] filters) => this.filters = filters ?? Array.Empty<IInputFilter>();

        internal override int WrapHeight() => Math.Max(base.WrapHeight(), MinHeight);

        // ----- change notification

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public void AddTextChangedListener(ITextWatcher watcher) => watchers.Add(watcher);
        public void RemoveTextChangedListener(ITextWatcher watcher) => watchers.Remove(watcher);

        /// <summary>The text as an editable: changing it changes the view (and notifies the watchers again).</summary>
        public IEditable EditableText => editable ??= new Editable(this);

        /// <summary>Replaces text[start..end] with <paramref name="insert"/>: filters apply, then watchers and listeners hear before,
        /// on and after the change.</summary>
        internal void Replace(int start, int end, string insert, Java.Lang.ICharSequence styled)
        {
            foreach (var filter in filters)
                insert = filter.Filter(insert, text, start, end) ?? insert;
            int before = end - start, after = insert.Length;
            var current = new Java.Lang.String(text);
            foreach (var watcher in watchers.ToList())
                watcher.BeforeTextChanged(current, start, before, after);
            text = text.Substring(0, start) + insert + text.Substring(end);
            formatted = styled != null && styled.ToString() == text ? styled : null;
            var changed = new Java.Lang.String(text);
            foreach (var watcher in watchers.ToList())
                watcher.OnTextChanged(changed, start, before, after);
            TextChanged?.Invoke(this, new TextChangedEventArgs(before, after));
            foreach (var watcher in watchers.ToList())
                watcher.AfterTextChanged(EditableText);
        }

        // ----- editor actions (the keyboard's action key)

        public event EventHandler<EditorActionEventArgs> EditorAction;

        public partial class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, ImeAction actionId)
            {
                Handled = handled;
                ActionId = actionId;
            }

            public ImeAction ActionId { get; }
            public bool Handled { get; set; }
        }

        /// <summary>The keyboard's action key was pressed (Done, Next...).</summary>
        public virtual void OnEditorAction(ImeAction actionCode)
        {
            var handler = EditorAction;
            if (handler != null)
            {
                var args = new EditorActionEventArgs(true, actionCode);
                handler(this, args);
                if (args.Handled)
                    return;
            }
            // Only Done gets default handling here. Android's TextView also moves focus for Next
            // and Previous when no listener handles the action.
            if (actionCode == ImeAction.Done && Context?.GetSystemService(Context.InputMethodService) is InputMethodManager keyboard)
                keyboard.HideSoftInputFromWindow(WindowToken, HideSoftInputFlags.None);
        }

        sealed class Editable : Java.Lang.Object, IEditable
        {
            readonly TextView owner;

            public Editable(TextView owner) { this.owner = owner; }

            public int Length() => owner.text.Length;
            public IEditable Append(char text) => Replace(owner.text.Length, owner.text.Length, text.ToString());
            public IEditable Insert(int where, string text, int start, int end) => Replace(where, where, text.Substring(start, end - start));

            public IEditable Replace(int st, int en, string text)
            {
                owner.Replace(st, en, text, null);
                return this;
            }

            public override string ToString() => owner.text;
        }
    }

    public partial class EditText : TextView
    {
        public EditText(Context context) : this(context, null) { }

        public EditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Focusable = true;
            FocusableInTouchMode = true;
            Clickable = true;
        }

        internal override object SaveState() => Text;

        internal override void RestoreState(object state) => Text = (string)state;

        /// <summary>Focus shows the keyboard for this field.</summary>
        public override bool RequestFocus()
        {
            if (!base.RequestFocus())
                return false;
            (Context?.GetSystemService(Context.InputMethodService) as InputMethodManager)?.ShowSoftInput(this, ShowFlags.Implicit);
            return true;
        }
    }

    public partial class Button : TextView
    {
        public Button(Context context) : this(context, null) { }
        // every button has a background from the theme (a plain colour here)
        public Button(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Clickable = true;
            Background = new Android.Graphics.Drawables.ColorDrawable(Android.Graphics.Color.ParseColor("#D6D7D7"));
        }
    }
}
