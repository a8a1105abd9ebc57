// Stand-in for Mono.Android (Android.App.Dialog, AlertDialog (+Builder), DatePickerDialog, Android.Content.IDialogInterface):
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
    public partial interface IDialogInterface
    {
        void Cancel();
        void Dismiss();
    }

    public partial class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }
}

namespace Android.App
{
    public partial class Dialog : Java.Lang.Object, IDialogInterface
    {
        bool created;
        bool cancelable = true;

        public Dialog(Context context) : this(context, 0) { }

        public Dialog(Context context, int themeResId)
        {
            Context = context;
            Window = new Window(context, () => IsShowing);
        }

        public Context Context { get; }
        public Window Window { get; }
        public bool IsShowing { get; private set; }
        public bool Cancelable => cancelable;
        public string Title { get; private set; }
        public LayoutInflater LayoutInflater => LayoutInflater.From(Context);

        public event EventHandler DismissEvent;
        public event EventHandler CancelEvent;
        public event EventHandler ShowEvent;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnStop() { }

        public void SetCancelable(bool flag) => cancelable = flag;
        public void SetCanceledOnTouchOutside(bool cancel) { }
        public virtual void SetTitle(string title) => Title = title;
        public void SetContentView(View view) => Window.SetContentView(view);
        public void SetContentView(int layoutResID) => Window.SetContentView(LayoutInflater.Inflate(layoutResID, Window.ContentParent, false));
        public View FindViewById(int id) => Window.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => (T)Window.FindViewById(id);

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
            ShowEvent?.Invoke(this, EventArgs.Empty);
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

        public void Hide()
        {
            IsShowing = false;
            AppHost.dialogs.Remove(this);
        }

        public virtual void Cancel()
        {
            CancelEvent?.Invoke(this, EventArgs.Empty);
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
        Neutral = -3,
        Negative = -2,
        Positive = -1,
    }

    /// <summary>Title, message, an optional view and up to three buttons (ids android:button1/2/3); a button click runs
    /// its listener and closes the dialog.</summary>
    public partial class AlertDialog : Dialog
    {
        readonly LinearLayout panel;
        readonly TextView titleView;
        readonly TextView messageView;
        readonly FrameLayout custom;
        readonly LinearLayout buttons;

        protected AlertDialog(Context context) : this(context, 0) { }

        protected AlertDialog(Context context, int themeResId) : base(context, themeResId)
        {
            panel = new LinearLayout(context) { Orientation = Orientation.Vertical };
            titleView = new TextView(context) { Id = Android.Resource.Id.Title, Visibility = ViewStates.Gone };
            messageView = new TextView(context) { Id = Android.Resource.Id.Message, Visibility = ViewStates.Gone };
            custom = new FrameLayout(context) { Id = Android.Resource.Id.Custom };
            buttons = new LinearLayout(context) { Orientation = Orientation.Horizontal };
            panel.AddView(titleView);
            panel.AddView(messageView);
            panel.AddView(custom);
            panel.AddView(buttons);
            SetContentView(panel);
        }

        public override void SetTitle(string title)
        {
            base.SetTitle(title);
            titleView.Text = title;
            titleView.Visibility = string.IsNullOrEmpty(title) ? ViewStates.Gone : ViewStates.Visible;
        }

        public void SetMessage(string message)
        {
            messageView.Text = message;
            messageView.Visibility = string.IsNullOrEmpty(message) ? ViewStates.Gone : ViewStates.Visible;
        }

        public void SetView(View view)
        {
            custom.RemoveAllViews();
            if (view != null)
                custom.AddView(view);
        }

        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler)
        {
            var id = whichButton == (int)DialogButtonType.Positive ? Android.Resource.Id.Button1 : whichButton == (int)DialogButtonType.Negative ? Android.Resource.Id.Button2 : Android.Resource.Id.Button3;
            if (buttons.FindViewById(id) is View old)
                buttons.RemoveView(old);
            var button = new Button(Context) { Id = id, Text = text };
            button.Click += (sender, e) =>
            {
                handler?.Invoke(this, new DialogClickEventArgs(whichButton));
                Dismiss();
            };
            buttons.AddView(button);
        }

        public Button GetButton(int whichButton) => buttons.FindViewById<Button>(whichButton == (int)DialogButtonType.Positive ? Android.Resource.Id.Button1 : whichButton == (int)DialogButtonType.Negative ? Android.Resource.Id.Button2 : Android.Resource.Id.Button3);

        public partial class Builder : Java.Lang.Object
        {
            readonly Context context;
            readonly int theme;
            string title;
            string message;
            View view;
            bool cancelable = true;
            (string Text, EventHandler<DialogClickEventArgs> Handler)? positive, negative, neutral;
            EventHandler dismiss;

            public Builder(Context context) : this(context, 0) { }

            public Builder(Context context, int themeResId)
            {
                this.context = context;
                theme = themeResId;
            }

            public Context Context => context;

            public Builder SetTitle(string title) { this.title = title; return this; }
            public Builder SetTitle(int titleId) => SetTitle(context.GetString(titleId));
            public Builder SetMessage(string message) { this.message = message; return this; }
            public Builder SetMessage(int messageId) => SetMessage(context.GetString(messageId));
            public Builder SetView(View view) { this.view = view; return this; }
            public Builder SetView(int layoutResId) => SetView(LayoutInflater.From(context).Inflate(layoutResId, null));
            public Builder SetCancelable(bool cancelable) { this.cancelable = cancelable; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { positive = (text, handler); return this; }
            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetPositiveButton(context.GetString(textId), handler);
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { negative = (text, handler); return this; }
            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNegativeButton(context.GetString(textId), handler);
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { neutral = (text, handler); return this; }
            public Builder SetOnDismissListener(EventHandler handler) { dismiss = handler; return this; }

            public AlertDialog Create()
            {
                var dialog = new AlertDialog(context, theme);
                dialog.SetTitle(title);
                dialog.SetMessage(message);
                dialog.SetView(view);
                dialog.SetCancelable(cancelable);
                if (positive is var (positiveText, positiveHandler))
                    dialog.SetButton((int)DialogButtonType.Positive, positiveText, positiveHandler);
                if (negative is var (negativeText, negativeHandler))
                    dialog.SetButton((int)DialogButtonType.Negative, negativeText, negativeHandler);
                if (neutral is var (neutralText, neutralHandler))
                    dialog.SetButton((int)DialogButtonType.Neutral, neutralText, neutralHandler);
                if (dismiss != null)
                    dialog.DismissEvent += dismiss;
                return dialog;
            }

            public AlertDialog Show()
            {
                var dialog = Create();
                dialog.Show();
                return dialog;
            }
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
                this.callBack?.Invoke(this, new DateSetEventArgs(DatePicker, DatePicker.Year, DatePicker.Month, DatePicker.DayOfMonth)));
            SetButton((int)DialogButtonType.Negative, "Cancelar", null);
        }

        public DatePicker DatePicker { get; }

        public void UpdateDate(int year, int month, int dayOfMonth) => DatePicker.UpdateDate(year, month, dayOfMonth);

        public partial class DateSetEventArgs : EventArgs
        {
            public DateSetEventArgs(DatePicker view, int year, int monthOfYear, int dayOfMonth)
            {
                View = view;
                Year = year;
                MonthOfYear = monthOfYear;
                DayOfMonth = dayOfMonth;
            }

            public DatePicker View { get; }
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

        DateTime Value => DateTime.TryParseExact(dateField.Text, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date : DateTime.Today;

        public int Year => Value.Year;
        /// <summary>0-based, as on Android.</summary>
        public int Month => Value.Month - 1;
        public int DayOfMonth => Value.Day;
        public long MinDate { get; set; }
        public long MaxDate { get; set; }

        public void UpdateDate(int year, int month, int dayOfMonth) => dateField.Text = new DateTime(year, month + 1, dayOfMonth).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
    }
}
