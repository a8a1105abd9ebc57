// Stand-in for Mono.Android (Android.App.Dialog, AlertDialog, DatePickerDialog, Android.Content.DialogClickEventArgs):
// a dialog is on screen (AppHost.Dialogs) from Show until dismissed; its own window holds its content.
using System;
using System.Globalization;
using Android.Content;
using Android.Host;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.Content
{
    public partial class DialogClickEventArgs : EventArgs { }
}

namespace Android.App
{
    public partial class Dialog : Java.Lang.Object
    {
        bool created;
        bool cancelable = true;

        public Dialog(Context context) : this(context, 0) { }

        /// <summary>
        /// This stub ignores themeResId; Android styles the dialog with that theme.
        /// </summary>
        public Dialog(Context context, int themeResId)
        {
            Context = context;
            Window = new Window(context, () => IsShowing);
        }

        public Context Context { get; }
        public Window Window { get; }
        public bool IsShowing { get; private set; }

        public event EventHandler DismissEvent;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnStop() { }

        public void SetCancelable(bool flag) => cancelable = flag;
        public void SetContentView(View view) => Window.SetContentView(view);

        public void Create()
        {
            if (created)
                return;
            created = true;
            OnCreate(null);
        }

        public virtual void Show()
        {
            if (IsShowing)
                return;
            Create();
            OnStart();
            IsShowing = true;
            AppHost.dialogs.Add(this);
            Window.DecorView.OnLayoutChanged();
        }

        public virtual void Dismiss()
        {
            if (!IsShowing)
                return;
            IsShowing = false;
            AppHost.dialogs.Remove(this);
            OnStop();
            Looper.MainLooper.Post(() => DismissEvent?.Invoke(this, EventArgs.Empty));
        }

        public virtual void Cancel()
        {
            // This stub only dismisses; Android first sends the dialog's cancel message, which
            // runs a cancel listener, and then dismisses.
            Dismiss();
        }

        /// <summary>The back key closes a cancelable dialog.</summary>
        public virtual void OnBackPressed()
        {
            if (cancelable)
                Cancel();
        }
    }

    public enum DialogButtonType
    {
        Negative = -2,
        Positive = -1,
    }

    /// <summary>An optional view and up to three buttons (ids android:button1/2/3); a button click runs
    /// its listener and closes the dialog.</summary>
    public partial class AlertDialog : Dialog
    {
        readonly LinearLayout panel;
        readonly FrameLayout custom;
        readonly LinearLayout buttons;

        protected AlertDialog(Context context) : this(context, 0) { }

        protected AlertDialog(Context context, int themeResId) : base(context, themeResId)
        {
            panel = new LinearLayout(context) { Orientation = Orientation.Vertical };
            custom = new FrameLayout(context) { Id = Android.Resource.Id.Custom };
            buttons = new LinearLayout(context) { Orientation = Orientation.Horizontal };
            panel.AddView(custom);
            panel.AddView(buttons);
            SetContentView(panel);
        }

        public void SetView(View view)
        {
            custom.RemoveAllViews();
            if (view != null)
                custom.AddView(view);
        }

        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler)
        {
            // Any value other than Positive or Negative maps to button3 in this stub; Android
            // accepts only the positive, negative and neutral constants and rejects others.
            var id = whichButton == (int)DialogButtonType.Positive ? Android.Resource.Id.Button1 : whichButton == (int)DialogButtonType.Negative ? Android.Resource.Id.Button2 : Android.Resource.Id.Button3;
            if (buttons.FindViewById(id) is View old)
                buttons.RemoveView(old);
            var button = new Button(Context) { Id = id, Text = text };
            button.Click += (sender, e) =>
            {
                handler?.Invoke(this, new DialogClickEventArgs());
                Dismiss();
            };
            buttons.AddView(button);
        }
    }

    /// <summary>A date picker (its date is typed as dd/MM/yyyy in its field, id android:edit) with OK (button1) and Cancelar (button2).</summary>
    public partial class DatePickerDialog : AlertDialog
    {
        readonly EventHandler<DateSetEventArgs> callBack;

        public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : base(context)
        {
            this.callBack = callBack;
            DatePicker = new DatePicker(context);
            DatePicker.UpdateDate(year, monthOfYear, dayOfMonth);
            SetView(DatePicker);
            SetButton((int)DialogButtonType.Positive, "OK", (sender, e) =>
                this.callBack?.Invoke(this, new DateSetEventArgs(DatePicker.Year, DatePicker.Month, DatePicker.DayOfMonth)));
            // This stub hard-codes the button text; Android takes the cancel label from its
            // localized system strings.
            SetButton((int)DialogButtonType.Negative, "Cancelar", null);
        }

        public DatePicker DatePicker { get; }

        public partial class DateSetEventArgs : EventArgs
        {
            public DateSetEventArgs(int year, int monthOfYear, int dayOfMonth)
            {
                Year = year;
                MonthOfYear = monthOfYear;
                DayOfMonth = dayOfMonth;
            }

            public int Year { get; }
            /// <summary>0-based, as on Android.</summary>
            public int MonthOfYear { get; }
            public int DayOfMonth { get; }
            public DateTime Date => new DateTime(Year, MonthOfYear + 1, DayOfMonth);
        }
    }
}

namespace Android.Widget
{
    /// <summary>Holds a date, shown and edited as dd/MM/yyyy in its field (id android:edit).</summary>
    public partial class DatePicker : FrameLayout
    {
        readonly EditText dateField;

        public DatePicker(Context context) : this(context, null) { }

        public DatePicker(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs)
        {
            dateField = new EditText(context) { Id = Android.Resource.Id.Edit };
            AddView(dateField);
        }

        /// <summary>
        /// In this stub the date lives in a text field, so text that doesn't parse as dd/MM/yyyy
        /// reads as today's date; the Android widget only holds dates picked from it.
        /// </summary>
        DateTime Value => DateTime.TryParseExact(dateField.Text, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date : DateTime.Today;

        public int Year => Value.Year;
        /// <summary>0-based, as on Android.</summary>
        public int Month => Value.Month - 1;
        public int DayOfMonth => Value.Day;

        public void UpdateDate(int year, int month, int dayOfMonth) => dateField.Text = new DateTime(year, month + 1, dayOfMonth).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
    }
}
