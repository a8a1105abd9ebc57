/*
 * Base for the app's dialogs: subclasses set Activity and Dialog in their constructors. Show and
 * Dismiss post to the UI thread, call the Android dialog, then raise OnShow or OnDismiss, which
 * only subclasses can subscribe to.
 */
using System;
using Android.App;
using Android.Views;

namespace PririFen.Droid.Code
{
    public abstract class H3AlertDialog
    {
        protected Activity Activity { get; set; }
        protected Dialog Dialog { get; set; }

        protected event EventHandler OnShow;
        protected event EventHandler OnDismiss;

        public void Show()
        {
            this.Activity.RunOnUiThread(() => 
            {
                this.Dialog.Show();
                OnShow?.Invoke(this, EventArgs.Empty);
            });
        }

        public void Dismiss()
        {
            this.Activity.RunOnUiThread(() =>
            {
                this.Dialog.Dismiss();
                OnDismiss?.Invoke(this, EventArgs.Empty);
            });
        }
    }
}
