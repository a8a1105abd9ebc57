/*
 * Builds a modal dialog that shows the user's rank progress, with a close button and a challenges
 * button. The constructor inflates the layout on the UI thread and keeps the progress bar and text
 * views. The write-only properties then push values straight into those views.
 */
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using System;

namespace PririFen.Droid.Code
{
    public class AlertDialogFriendlyOfferNotAllowed : H3AlertDialog
    {

        /// <summary>
        /// These setters write to views found in the constructor's UI-thread block, so that block
        /// must have run first; before then the views are null.
        /// </summary>
        public int RankMaxProgress
        {
            set
            {
                RankProgressBar.Max = value;
            }
        }
        public int RankProgress
        {
            set
            {
                RankProgressBar.Progress = value;
            }
        }

        public string RankText
        {
            set
            {
                RankTextView.Text = value;
            }
        }

        public string PointsText
        {
            set
            {
                Utils.SetSpannableStringFromText(PointsTextView, value);
            }
        }

        public string ProgressText
        {
            set
            {
                Utils.SetSpannableStringFromText(ProgressTextView, value);
            }
        }


        private ProgressBar RankProgressBar { get; set; }
        private TextView RankTextView { get; set; }
        private TextView PointsTextView { get; set; }
        private TextView ProgressTextView { get; set; }


        public AlertDialogFriendlyOfferNotAllowed(Activity activity, EventHandler challengesButtonEvent = null)
        {

            Activity = activity;

            Activity.RunOnUiThread(() =>
            {

                View view = Activity.LayoutInflater.Inflate(Resource.Layout.AlertDialogFriendlyOfferNotAllowedLayout, null);

                Button closeButton = view.FindViewById<Button>(Resource.Id.alert_friendly_offer_not_allowed_close_button);
                Button challengesButton = view.FindViewById<Button>(Resource.Id.alert_friendly_offer_not_allowed_challenges_button);

                RankProgressBar = view.FindViewById<ProgressBar>(Resource.Id.alert_friendly_offer_not_allowed_progress);
                RankTextView = view.FindViewById<TextView>(Resource.Id.alert_friendly_offer_not_allowed_rank);
                PointsTextView = view.FindViewById<TextView>(Resource.Id.alert_friendly_offer_not_allowed_points);
                ProgressTextView = view.FindViewById<TextView>(Resource.Id.alert_friendly_offer_not_allowed_progress_text);

                closeButton.Click += (object sender, EventArgs e) =>
                {
                    Dismiss();
                };

                // A supplied handler replaces the default dismiss, leaving closing to the caller;
                // without one, the challenges button only dismisses the dialog.
                if (challengesButtonEvent != null)
                {
                    challengesButton.Click += challengesButtonEvent;
                }
                else
                {
                    challengesButton.Click += (object sender, EventArgs e) =>
                    {
                        Dismiss();
                    };
                }


                // Create and setup the dialog
                Dialog = new Dialog(Activity, Resource.Style.AlertDialogStyle);
                Dialog.SetContentView(view);
                // Not cancelable: back presses and outside taps leave it open, so it closes only
                // through Dismiss.
                Dialog.SetCancelable(false);

            });
        }

    }
}
