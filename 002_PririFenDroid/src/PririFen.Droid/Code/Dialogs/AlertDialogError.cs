/*
 * Builds a non-cancellable error dialog with a title, a message and a single close button, which
 * the caller shows later through the base Show. All view inflation and the Dialog assignment
 * happen inside Activity.RunOnUiThread, so Dialog is set only once that callback has run.
 */
using System;
using System.Text;
using Android.App;
using Android.Views;
using Android.Widget;
using RestaurantApp;
using RestaurantApp.Model;

namespace PririFen.Droid.Code
{
    public class AlertDialogError : H3AlertDialog
    {
        public AlertDialogError(Activity activity,
                                String title,
                                String message,
                                String closeButtonText = null,
                                EventHandler closeButtonEvent = null)
        {
            this.Activity = activity;

            this.Activity.RunOnUiThread(() =>
            {
                var container = this.Activity.LayoutInflater.Inflate(Resource.Layout.AlertDialogErrorLayout, null);

                var titleTextView = container.FindViewById<TextView>(Resource.Id.alert_dialog_error_title);
                var messageTextView = container.FindViewById<TextView>(Resource.Id.alert_dialog_error_text);
                var button = container.FindViewById<Button>(Resource.Id.alert_dialog_error_close_button);

                titleTextView.Text = title;
                messageTextView.Text = message;

                // Null, empty or whitespace text falls back to the localized close string.
                if (!String.IsNullOrWhiteSpace(closeButtonText))
                {
                    button.Text = closeButtonText;
                }
                else
                {
                    button.Text = this.Activity.GetString(Resource.String.close);
                }

                // A supplied handler replaces the dismissing fallback, so it must call Dismiss
                // itself. SetCancelable(false) below also blocks the back key, leaving the button
                // as the only way to close the dialog.
                if (closeButtonEvent != null)
                {
                    button.Click += closeButtonEvent;
                }
                else //fallback to close the alert
                {
                    button.Click += (object sender, EventArgs args) => { this.Dismiss(); };

                }

                this.Dialog = new Dialog(this.Activity, Resource.Style.AlertDialogStyle);
                this.Dialog.SetContentView(container);
                this.Dialog.SetCancelable(false);
            });
        }
    }
}
