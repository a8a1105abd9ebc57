/*
 * Builds a two-button message dialog with an image, a title, an optional subtitle and an optional
 * message, hiding whichever optional parts are blank. It also offers a factory for the
 * order-success dialog. Construction runs in Activity.RunOnUiThread and reads button styling and
 * the default image from DroidManager.Configuration.AppConfig. BuildOrderSuccessDialog picks the
 * message from a resource or a staging message, builds the subtitle from the current cart's short
 * transaction ID, and wires the finish button to dismiss the dialog and navigate to notifications.
 */
using Android.App;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using System;
using Unified.Droid.Utils;

namespace PririFen.Droid.Code
{
    public class AlertDialogMessage : H3AlertDialog
    {
        public AlertDialogMessage(
            Activity activity, 
            String title,
            String message = null,
            Drawable imageDrawable = null,
            String subtitleText = null,
            String positiveButtonText = null, 
            EventHandler positiveButtonEvent = null, 
            String negativeButtonText = null, 
            EventHandler negativeButtonEvent = null)
        {
            this.Activity = activity;

            if (imageDrawable == null)
                imageDrawable = DroidManager.Configuration.AppConfig.AlertConfig.SuccessImageDrawable;

            this.Activity.RunOnUiThread(() =>
            {
                var container = this.Activity.LayoutInflater.Inflate(Resource.Layout.AlertDialogMessageLayout, null);

                var imageView = container.FindViewById<ImageView>(Resource.Id.alert_dialog_message_image);
                var titleTextView = container.FindViewById<TextView>(Resource.Id.alert_dialog_message_title);
                var subtitleTextView = container.FindViewById<TextView>(Resource.Id.alert_dialog_message_subtitle);
                var messageTextView = container.FindViewById<TextView>(Resource.Id.alert_dialog_message_text);
                var negativeButton = container.FindViewById<Button>(Resource.Id.alert_dialog_message_negative_button);
                var positiveButton = container.FindViewById<Button>(Resource.Id.alert_dialog_message_positive_button);


                imageView.SetImageDrawable(imageDrawable);
                // The image is always tinted with Color_1, whether it came from the caller or from
                // the configured default.
                imageView.SetColorFilter(DroidManager.Configuration.AppConfig.Color_1);
                titleTextView.Text = title;

                if (!String.IsNullOrWhiteSpace(subtitleText))
                {
                    subtitleTextView.Text = subtitleText;
                }
                else
                {
                    subtitleTextView.Visibility = ViewStates.Gone;
                }

                // The text is assigned before the blank check, so a whitespace-only message is set
                // and then hidden.
                messageTextView.Text = message;

                if (String.IsNullOrWhiteSpace(message))
                {
                    messageTextView.Visibility = ViewStates.Gone;
                }

                // With a non-blank negative text, both buttons show. If SwapButtonStyles is set,
                // the negative button gets the type 1 selector with Color_2 text and the positive
                // button the type 2 selector with Color_1 text. With no negative text, the
                // negative button is hidden and the positive button keeps its layout style even
                // when swapping is on.
                if (!String.IsNullOrWhiteSpace(negativeButtonText))
                {
                    if (DroidManager.Configuration.AppConfig.AlertConfig.SwapButtonStyles)
                    {
                        // Uses the opposite style to the primary and second button (plevel 1 and 2)
                        negativeButton.SetBackgroundResource(Resource.Drawable.button_type1_selector);
                        negativeButton.SetTextColor(DroidManager.Configuration.AppConfig.Color_2);

                        positiveButton.SetBackgroundResource(Resource.Drawable.button_type2_selector);
                        positiveButton.SetTextColor(DroidManager.Configuration.AppConfig.Color_1);
                    }

                    negativeButton.Text = negativeButtonText;
                }
                else
                {
                    negativeButton.Visibility = ViewStates.Gone;
                }

                // The click handler is attached even when the button is hidden. A supplied handler
                // replaces the dismissing fallback and must dismiss the dialog itself.
                if (negativeButtonEvent != null)
                {
                    negativeButton.Click += negativeButtonEvent;
                }
                else //fallback to close the alert
                {
                    negativeButton.Click += (object sender, EventArgs args) => { this.Dismiss(); };
                }

                // The positive button is always visible and falls back to the localized close
                // string.
                if (!String.IsNullOrWhiteSpace(positiveButtonText))
                {
                    positiveButton.Text = positiveButtonText;
                }
                else
                {
                    positiveButton.Text = this.Activity.GetString(Resource.String.close);
                }

                if (positiveButtonEvent != null)
                {
                    positiveButton.Click += positiveButtonEvent;
                }
                else //fallback to close the alert
                {
                    positiveButton.Click += (object sender, EventArgs args) => { this.Dismiss(); };
                }

                this.Dialog = new Dialog(this.Activity, Resource.Style.AlertDialogStyle);
                this.Dialog.SetContentView(container);
                this.Dialog.SetCancelable(false);
            });
        }

        /// <summary>
        /// Message precedence: the resource text is used unless the current cart's store has a
        /// non-blank staging message, which replaces it with every "#DONTPUSH#" marker removed.
        /// With alreadyPaid, the paid-message resource and a newline go in front. Any exception
        /// from the staging lookup is logged and the resource text is kept.
        /// </summary>
        public static AlertDialogMessage BuildOrderSuccessDialog(Fragment fragment, Boolean alreadyPaid = false)
        {
            var message = fragment.GetString(Resource.String.dialog_order_success_message);

            // Get message from configured staging
            try
            {
                var stagingMessage = DroidManager.Instance.GetStagingMessage(DroidManager.Instance.CurrentCart.Store.store, 2);
                if (!String.IsNullOrWhiteSpace(stagingMessage))
                    message = stagingMessage.Replace("#DONTPUSH#", "");
            }
            catch (Exception ex)
            {
                ex.LogException();
            }

            if (alreadyPaid)
            {
                // Shows the you-have-paid message, and the configured message
                message = fragment.GetString(Resource.String.dialog_order_success_already_paid_message) + "\n" + message;
            }

            // Declared before construction so the positive handler's lambda can capture it; it is
            // assigned by the time the button can be clicked.
            AlertDialogMessage alertDialog = null;

            alertDialog = new AlertDialogMessage(
                fragment.Activity,
                fragment.GetString(Resource.String.dialog_order_success_title),
                message,
                subtitleText: fragment.GetString(Resource.String.order) + " # " + DroidManager.Instance.CurrentCart.ShortTransactionId,
                positiveButtonText: fragment.GetString(Resource.String.finish),
                positiveButtonEvent: (object sender, EventArgs args) =>
                {
                    alertDialog.Dismiss();
                    // Dismisses the dialog first, then requests navigation to the notifications
                    // screen.
                    fragment.RequestNavigationTo(new Notifications.Fragments.NotificationsFragment());
                });

            return alertDialog;
        }
    }
}
