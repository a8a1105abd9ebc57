/*
 * Builds a non-cancellable dialog with an image, a title, a message, one labeled text field and a
 * close button, and exposes the typed text through InputText. The field wrapper is created inside
 * the RunOnUiThread callback, so reading InputText before that callback has run throws a
 * NullReferenceException. A close handler runs after construction, so it can read InputText.
 */
using System;
using System.Text;
using Android.App;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using PririFen.Droid.Code.Components;

namespace PririFen.Droid.Code
{
    public class AlertDialogInput : H3AlertDialog
    {

        private TextFieldComponent InputTextField { get; set; }
        public String InputText { get { return this.InputTextField.Text; } }



        public AlertDialogInput(Activity activity,
                                String title,
                                String message,
                                String inputLabel,
                                Drawable imageDrawable = null,
                                String closeButtonText = null,
                                EventHandler closeButtonEvent = null,
                                Boolean isCancellable = true)
        {

            this.Activity = activity;

            // The default image is read on the calling thread, before the UI callback, from
            // AlertConfig without null checks.
            if (imageDrawable == null)
                imageDrawable = DroidManager.Configuration.AppConfig.AlertConfig.SuccessImageDrawable;

            this.Activity.RunOnUiThread(() =>
            {
                var container = this.Activity.LayoutInflater.Inflate(Resource.Layout.AlertDialogInputLayout, null);

                var imageView = container.FindViewById<ImageView>(Resource.Id.alert_dialog_input_image);
                var titleTextView = container.FindViewById<TextView>(Resource.Id.alert_dialog_input_title);
                var messageTextView = container.FindViewById<TextView>(Resource.Id.alert_dialog_input_text);
                var inputFieldView = container.FindViewById<View>(Resource.Id.alert_dialog_input_field);
                var buttonClose = container.FindViewById<Button>(Resource.Id.alert_dialog_input_close_button);


                imageView.SetImageDrawable(imageDrawable);
                titleTextView.Text = title;
                messageTextView.Text = message;


                // The component is kept in InputTextField so that InputText can read the current
                // text from it after the dialog is shown.
                this.InputTextField = new TextFieldComponent(inputFieldView);
                this.InputTextField.TextLabel = inputLabel;


                // Blank or null button text falls back to the localized close string.
                if (!String.IsNullOrWhiteSpace(closeButtonText))
                {
                    buttonClose.Text = closeButtonText;
                }
                else
                {
                    buttonClose.Text = this.Activity.GetString(Resource.String.close);
                }

                // A supplied handler replaces the dismissing fallback and must call Dismiss
                // itself, because SetCancelable(false) disables closing with the back key.
                if (closeButtonEvent != null)
                {
                    buttonClose.Click += closeButtonEvent;
                }
                else //fallback to close the alert
                {
                    buttonClose.Click += (object sender, EventArgs args) => { this.Dismiss(); };

                }

                this.Dialog = new Dialog(this.Activity, Resource.Style.AlertDialogStyle);
                this.Dialog.SetContentView(container);
                this.Dialog.SetCancelable(false);
            });
        }
    }
}
