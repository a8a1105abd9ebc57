// Stand-in for Mono.Android (Android.Widget: CompoundButton, CheckBox, RadioButton, RadioGroup, ImageView,
// ImageButton, ProgressBar): checkable buttons (a tap toggles them), radio groups keeping one button checked, images.
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public abstract partial class CompoundButton : Button
    {
        bool isChecked;
        bool broadcasting;

        protected CompoundButton(Context context) : this(context, null) { }
        protected CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        /// <summary>The radio group's own listener (separate from the app's, as on Android).</summary>
        internal event Action<CompoundButton, bool> CheckedStateChanged;

        public partial class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }

        public virtual bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value)
                    return;
                isChecked = value;
                if (broadcasting)
                    return;
                broadcasting = true;
                try
                {
                    CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
                    CheckedStateChanged?.Invoke(this, value);
                }
                finally
                {
                    broadcasting = false;
                }
            }
        }

        public virtual void Toggle() => Checked = !Checked;

        internal override object SaveState() => Checked;

        internal override void RestoreState(object state) => Checked = (bool)state;

        /// <summary>A tap toggles the button, then its click listener runs.</summary>
        public override bool PerformClick()
        {
            // Returns true even with no click listener, while Android's CompoundButton returns
            // whether a listener handled the click.
            Toggle();
            base.PerformClick();
            return true;
        }

        /// <summary>
        /// The drawable is ignored, while Android sets it as the button's check mark image.
        /// </summary>
        public void SetButtonDrawable(int resId) { }
    }

    public partial class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public partial class RadioButton : CompoundButton
    {
        public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>A tap checks a radio button; it does not uncheck it.</summary>
        public override void Toggle()
        {
            if (!Checked)
                base.Toggle();
        }
    }

    /// <summary>Keeps at most one of its radio buttons checked and tells which one.</summary>
    public partial class RadioGroup : LinearLayout
    {
        int checkedId = NoId;
        bool protect;

        public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs) { Orientation = Orientation.Vertical; }

        public int CheckedRadioButtonId => checkedId;

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public partial class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(int checkedId) { CheckedId = checkedId; }
            public int CheckedId { get; }
        }

        public void Check(int id)
        {
            if (id != NoId && id == checkedId)
                return;
            if (checkedId != NoId)
                SetCheckedStateForView(checkedId, false);
            if (id != NoId)
                SetCheckedStateForView(id, true);
            SetCheckedId(id);
        }

        public void ClearCheck() => Check(NoId);

        void SetCheckedStateForView(int viewId, bool state)
        {
            if (FindViewById(viewId) is RadioButton button)
            {
                protect = true;
                button.Checked = state;
                protect = false;
            }
        }

        void SetCheckedId(int id)
        {
            checkedId = id;
            CheckedChange?.Invoke(this, new CheckedChangeEventArgs(id));
        }

        void ChildCheckedStateChanged(CompoundButton button, bool isChecked)
        {
            if (protect)
                return;
            protect = true;
            if (checkedId != NoId && checkedId != button.Id)
                SetCheckedStateForView(checkedId, false);
            protect = false;
            SetCheckedId(button.Id);
        }

        public override void OnViewAdded(View child)
        {
            base.OnViewAdded(child);
            if (!(child is RadioButton button))
                return;
            if (button.Checked)
            {
                protect = true;
                if (checkedId != NoId)
                    SetCheckedStateForView(checkedId, false);
                protect = false;
                SetCheckedId(button.Id);
            }
            button.CheckedStateChanged += ChildCheckedStateChanged;
        }

        public override void OnViewRemoved(View child)
        {
            base.OnViewRemoved(child);
            if (child is RadioButton button)
                button.CheckedStateChanged -= ChildCheckedStateChanged;
        }
    }

    public partial class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public sealed partial class ScaleType : Java.Lang.Object
        {
            readonly string name;
            ScaleType(string name) { this.name = name; }
            public static ScaleType FitCenter { get; } = new ScaleType("FIT_CENTER");
            public override string ToString() => name;
        }

        /// <summary>What the view shows (a drawable of the app, a colour, a bitmap), null when empty.</summary>
        public Drawable Drawable { get; private set; }
        public ColorStateList ImageTintList { get; set; }

        public void SetImageDrawable(Drawable drawable) => Drawable = drawable;
        public void SetImageResource(int resId) => Drawable = resId == 0 ? null : Resources.GetDrawable(resId);
        public void SetImageBitmap(Bitmap bm) => Drawable = bm == null ? null : new BitmapDrawable(Resources, bm);
        /// <summary>
        /// Scale type and the two colour-filter methods below do nothing, while on Android they
        /// change how the image is scaled and tinted.
        /// </summary>
        public void SetScaleType(ScaleType scaleType) { }
        public void SetColorFilter(Color color) { }
        public void ClearColorFilter() { }
    }

    public partial class ImageButton : ImageView
    {
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { Clickable = true; Focusable = true; }
    }

    public partial class ProgressBar : View
    {
        int progress;

        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>
        /// Lowering Max leaves a larger Progress as it is, whereas Android's setMax clamps the
        /// current progress down to the new maximum.
        /// </summary>
        public int Max { get; set; } = 100;
        public int Progress
        {
            get => progress;
            set => progress = Math.Clamp(value, 0, Max);
        }
        public ColorStateList ProgressTintList { get; set; }
    }
}
