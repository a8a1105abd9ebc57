/*
 * Builds a non-cancellable dialog with an image, a title, two radio groups of two buttons each
 * (each group with its own label and text), a positive button and an optional negative button. The
 * groups and buttons are published as properties so a caller's click handler can read which
 * buttons are checked. Everything is built inside Activity.RunOnUiThread, so these properties stay
 * null until that callback runs. Unlike the message dialog, the image is not tinted and the top
 * and bottom texts are not hidden when blank.
 */
using System;
using System.Text;
using Android.App;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;

namespace PririFen.Droid.Code
{
    public class AlertDialogRadio : H3AlertDialog
    {
        /// <summary>
        /// Assigned inside the UI callback and otherwise read-only; each stays null until that
        /// callback has run.
        /// </summary>
        public RadioGroup TopRadioGroup { get; private set; }
        public RadioButton TopLeftRadioButton { get; private set; }
        public RadioButton TopRightRadioButton { get; private set; }

        public RadioGroup BottomRadioGroup { get; private set; }
        public RadioButton BottomLeftRadioButton { get; private set; }
        public RadioButton BottomRightRadioButton { get; private set; }


        public AlertDialogRadio(
            Activity activity,
            String title,
            String topText,
            String bottomText,
            String topRadioLabelText,
            String bottomRadioLabelText,
            String topLeftRadioButtonText,
            String topRightRadioButtonText,
            String bottomLeftRadioButtonText,
            String bottomRightRadioButtonText,
            Drawable imageDrawable = null,
            String positiveButtonText = null,
            EventHandler positiveButtonEvent = null,
            String negativeButtonText = null,
            EventHandler negativeButtonEvent = null)
        {
            this.Activity = activity;

            // The default image comes from AlertConfig and is read on the calling thread, before
            // the UI callback.
            if (imageDrawable == null)
                imageDrawable = DroidManager.Configuration.AppConfig.AlertConfig.SuccessImageDrawable;

            this.Activity.RunOnUiThread(() =>
            {
                var container = this.Activity.LayoutInflater.Inflate(Resource.Layout.AlertDialogRadioLayout, null);

                var imageView = container.FindViewById<ImageView>(Resource.Id.alert_dialog_radio_image);
                var titleTextView = container.FindViewById<TextView>(Resource.Id.alert_dialog_radio_title);
                var topTextView = container.FindViewById<TextView>(Resource.Id.alert_dialog_radio_top_text);
                var topMessageTextView = container.FindViewById<TextView>(Resource.Id.alert_dialog_radio_top_label);
                var bottomMessageTextView = container.FindViewById<TextView>(Resource.Id.alert_dialog_radio_bottom_label);
                var bottomTextView = container.FindViewById<TextView>(Resource.Id.alert_dialog_radio_bottom_text);
                var negativeButton = container.FindViewById<Button>(Resource.Id.alert_dialog_radio_negative_button);
                var positiveButton = container.FindViewById<Button>(Resource.Id.alert_dialog_radio_positive_button);

                // Each radio button is stored and labeled right after lookup. No button is checked
                // here, so the initial selection is whatever the layout declares.
                this.TopRadioGroup = container.FindViewById<RadioGroup>(Resource.Id.alert_dialog_radio_top_group);
                this.TopLeftRadioButton = container.FindViewById<RadioButton>(Resource.Id.alert_dialog_radio_top_left_button);
                this.TopLeftRadioButton.Text = topLeftRadioButtonText;
                this.TopRightRadioButton = container.FindViewById<RadioButton>(Resource.Id.alert_dialog_radio_top_right_button);
                this.TopRightRadioButton.Text = topRightRadioButtonText;


                this.BottomRadioGroup = container.FindViewById<RadioGroup>(Resource.Id.alert_dialog_radio_bottom_group);
                this.BottomLeftRadioButton = container.FindViewById<RadioButton>(Resource.Id.alert_dialog_radio_bottom_left_button);
                this.BottomLeftRadioButton.Text = bottomLeftRadioButtonText;
                this.BottomRightRadioButton = container.FindViewById<RadioButton>(Resource.Id.alert_dialog_radio_bottom_right_button);
                this.BottomRightRadioButton.Text = bottomRightRadioButtonText;

                topMessageTextView.Text = topRadioLabelText;
                bottomMessageTextView.Text = bottomRadioLabelText;

                // The top and bottom texts are assigned as given, without being hidden when blank.
                imageView.SetImageDrawable(imageDrawable);
                titleTextView.Text = title;
                topTextView.Text = topText;
                bottomTextView.Text = bottomText;

                // Same rule as the message dialog: the negative button appears only with non-blank
                // text, and only then does SwapButtonStyles swap the selectors and text colors
                // (the negative button gets type 1 with Color_2, the positive button type 2 with
                // Color_1).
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

                // The handler is attached even to a hidden negative button. A supplied handler
                // replaces the dismissing fallback and must call Dismiss itself.
                if (negativeButtonEvent != null)
                {
                    negativeButton.Click += negativeButtonEvent;
                }
                else //fallback to close the alert
                {
                    negativeButton.Click += (object sender, EventArgs args) => { this.Dismiss(); };
                }

                // The positive button is always shown, labeled with the localized close string
                // when no text is given.
                if (!String.IsNullOrWhiteSpace(positiveButtonText))
                {
                    positiveButton.Text = positiveButtonText;
                }
                else
                {
                    positiveButton.Text = this.Activity.GetString(Resource.String.close);
                }

                // A supplied positive handler runs after construction, so it can read the radio
                // selection. It also replaces the dismissing fallback.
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
                // Non-cancellable, so the back key does not close the dialog and one of the
                // buttons has to.
                this.Dialog.SetCancelable(false);
            });
        }
    }
}
