/*
 * Shows one completed loyalty challenge as a trophy page with its image, title and completion
 * text, plus Share and Return buttons. The page either receives the challenge object or receives
 * only its ID and loads it on a background thread; ApplyData then fills the views or shows an
 * error dialog when nothing was found. When opened by ID, the icon starts hidden and fades in with
 * a bouncing scale animation once its image has loaded. Sharing hides the buttons, takes a
 * screenshot of the page and sends it through the system share chooser. If the storage permission
 * is missing, sharing waits for the activity's permission event.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;

using AndroidX.Fragment.App;

using FFImageLoading;
using FFImageLoading.Work;

using PririFen.Droid.Code.JalreMex.Fragments;

using RestaurantApp;

using Unified.Droid.Extensions;

namespace PririFen.Droid.Code.Challenges.Fragments
{
    /// <summary>
    /// The wall of fame fragment.
    /// </summary>
    public class WallOfFameFragment : Fragment
    {
        #region UI Elements

        /// <summary>
        /// Each UI property looks its view up again through FindViewById on every access, so these
        /// work only while the fragment's View exists, from OnViewCreated onward.
        /// </summary>
        private ImageView IconImageView => View.FindViewById<ImageView>(Resource.Id.wall_of_fame_icon);
        private TextView ChallengeTitleView => View.FindViewById<TextView>(Resource.Id.wall_of_fame_title);
        private TextView CompletedView => View.FindViewById<TextView>(Resource.Id.wall_of_fame_completed);
        private TextView ChallengeDescriptionView => View.FindViewById<TextView>(Resource.Id.wall_of_fame_description);
        private Button ShareButton => View.FindViewById<Button>(Resource.Id.wall_of_fame_share);
        private Button ReturnButton => View.FindViewById<Button>(Resource.Id.wall_of_fame_return);

        #endregion

        #region Properties      

        /// <summary>
        /// Set by the object constructor or filled by LoadChallengeAsync; a null value makes
        /// ApplyData show an error dialog instead of the trophy.
        /// </summary>
        private LoyaltyChallenge Challenge { get; set; }
        private long ChallengeID { get; set; }

        /// <summary>
        /// True only when built from an ID. It selects the fade-and-bounce entrance, and it makes
        /// Return and the error dialog go to JalreMexFragment instead of going back.
        /// </summary>
        private bool FromNotification { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        ///  Initializes a new instance of the <see cref="PririFen.Droid.Code.Challenges.Fragments.WallOfFameFragment"/> class.
        /// </summary> 
        public WallOfFameFragment(long challengeID)
        {
            // Only the ID is known here, so Challenge stays null and OnViewCreated loads it
            // through LoadChallengeAsync.
            ChallengeID = challengeID;
            FromNotification = true;
        }

        public WallOfFameFragment(LoyaltyChallenge challenge)
        {
            Challenge = challenge;
            // A null argument throws here when Id is read. With Challenge set, OnViewCreated
            // postpones the enter transition and applies the data without loading.
            ChallengeID = challenge.Id;
        }
        #endregion

        #region Data

        private async void LoadChallengeAsync()
        {
            RunOnUIThread(() => LoadingComponent.ToggleLoading(true));

            // The manager call runs on a thread-pool thread with a one-item ID list. Only the
            // first result is kept, and it is null when the list is null or empty.
            await System.Threading.Tasks.Task.Run(() => 
            {
                var list = DroidManager.Instance.LoyaltyManager.GetClientChallengesByTrophies(new List<long> { ChallengeID });
                Challenge = list?.FirstOrDefault();
            });

            // ApplyData touches views, so it runs on the UI thread after the await. The spinner is
            // hidden only after the data or the error dialog is in place.
            RunOnUIThread(() => 
            {
                ApplyData();
                LoadingComponent.ToggleLoading(false);
            });

        }


        private void ApplyData()
        {
            if(Challenge == null)
            {
                // Declared before it is assigned because the button callback must dismiss this
                // same dialog, and C# rejects reading a local inside its own initializer.
                AlertDialogError alertDialog = null;
                alertDialog = new AlertDialogError(Activity,
                                                GetString(Resource.String.unavailable),
                                                GetString(Resource.String.dialog_unable_to_load_message),
                                                null,
                                                (c, e) =>
                                                {
												alertDialog.Dismiss();
												if (FromNotification)
												{
												    RequestNavigationTo(new JalreMexFragment(), null, true, PririFen.Droid.Code.Activity.TransitionAnimation.SlideRight);
												}
												else
												{
												    RequestReturnNavigation();
												}
											});
                alertDialog.Show();
                return;
            }

           // The name includes the challenge Id so that Android's shared-element transition can
           // pair this icon with a view carrying the same transition name.
           IconImageView.TransitionName = $"ChallengeImageTransition_{Challenge.Id}";
            if(FromNotification)
            {
                // Kept invisible until the image loads; AnimateIcon then fades the alpha to 1.
                IconImageView.Alpha = 0f;
            }

            IconImageView.LoadImage(this.Activity,
                                        Challenge?.TrophiesImage,
                                        "c_fit",
                                        true,
                                        onLoadingSuccessCallback: (c, e) =>
                                        {
                                            // Resumes the enter transition postponed in
                                            // OnViewCreated only once the bitmap is present, so
                                            // the shared image does not animate empty.
                                            StartPostponedEnterTransition();

                                            if(FromNotification)
                                            {
                                                RunOnUIThread(() => 
                                                {
                                                    AnimateIcon();
                                                });
                                            }
                                        },
                                        forceLoadingSuccessEventHandlerCall: false,
                                        maxHeight: 180,
                                        maxWidth: 180);

            IconImageView.SetColorFilter(DroidManager.Configuration.AppConfig.Color_1);
            if(DroidManager.Configuration.AppConfig.ChallengesPageConfig.WallOfFameImageApplyBackground)
            {
                IconImageView.SetBackgroundResource(Resource.Drawable.wall_of_fame_completed_icon_background);
            }

            ChallengeTitleView.Text = Challenge?.Title;
            ChallengeDescriptionView.Text = Challenge?.CompletedInfo;

            // Removing each handler before adding it keeps exactly one subscription even if
            // ApplyData runs again.
            ShareButton.Click -= ShareButtonClickEvent;
            ShareButton.Click += ShareButtonClickEvent;
            ReturnButton.Click -= ReturnButtonClickEvent;
            ReturnButton.Click += ReturnButtonClickEvent;
        }

        /// <summary>
        /// Builds a damped bounce that ends at full size. The icon snaps to 0.4 scale, then 13
        /// sequential steps alternate between full size and a shrink that gets smaller each time.
        /// Together with the bounce, a fade to opaque starts after a 200 ms delay.
        /// </summary>
        private void AnimateIcon()
        {
            float minScale = 0.4f;
            long duration = 350;
            long beginDelay = 200;
            int repeats = 13;

            IconImageView.ScaleX = minScale;
            IconImageView.ScaleY = minScale;

            float iteration = (1f - minScale) / (float) repeats;
            float scale = minScale + iteration;

            // Integer division gives dur = 350 / 13 = 26. endDur starts at 376 and drops by 26 per
            // step, so the steps last 376, 350, … 64 ms, 2860 ms in total.
            long dur = duration / repeats;
            long endDur = duration + dur;

            List<Android.Animation.Animator> animatorList = new List<Android.Animation.Animator>();

            for (int i = 0; i < repeats; i++)
            {
                bool isEven = i % 2 == 0;
                // Even steps return to 1. Odd steps use a scale that rises by about 0.046 per
                // step: 0.492 at i=1, 0.585 at i=3, up to 0.954 at i=11. Step 12 is even, so the
                // bounce ends at full size.
                var scaleX = Android.Animation.PropertyValuesHolder.OfFloat("scaleX", isEven ? 1f : scale);
                var scaleY = Android.Animation.PropertyValuesHolder.OfFloat("scaleY", isEven ? 1f : scale);
                var animator = Android.Animation.ObjectAnimator.OfPropertyValuesHolder(IconImageView, scaleX, scaleY);
                animator.SetDuration(endDur);
                animatorList.Add(animator);
                scale += iteration;
                endDur -= dur;
            }

            var scale_set = new Android.Animation.AnimatorSet();
            scale_set.PlaySequentially(animatorList);

            var alpha = Android.Animation.PropertyValuesHolder.OfFloat("alpha", 1f);

            var alpha_anim = Android.Animation.ObjectAnimator.OfPropertyValuesHolder(IconImageView, alpha);
            // repeats / 3 is integer 4, so the fade lasts 1400 ms and finishes well before the
            // 2860 ms bounce.
            alpha_anim.SetDuration(duration * (repeats / 3));

            var set = new Android.Animation.AnimatorSet();
            set.StartDelay = beginDelay;
            set.PlayTogether(alpha_anim, scale_set);
            set.Start();
        }

        #endregion

        #region Events

        private void ShareTrophy()
        {
            // The buttons are hidden and the completed label is shown so the screenshot contains
            // the label and not the controls. All three are restored right after the capture.
            ShareButton.Visibility = ViewStates.Invisible;
            ReturnButton.Visibility = ViewStates.Invisible;
            CompletedView.Visibility = ViewStates.Visible;

            // For example, the title "Ten Visits" becomes "Ten_Visits_" followed by the local
            // timestamp. A null title concatenates as empty, so the name then starts with "_".
            string fileName = Challenge?.Title?.Replace(" ", "_") + "_" + DateTime.Now.ToString("yyyy-MM-dd_HH:mm:ss");

            Android.Net.Uri screenshotUri = Utils.TakeScreenshot(Activity, View, fileName);

            ShareButton.Visibility = ViewStates.Visible;
            ReturnButton.Visibility = ViewStates.Visible;
            CompletedView.Visibility = ViewStates.Invisible;

            // The views are already restored by this point, so a failed capture only adds the
            // error dialog.
            if (screenshotUri == null)
            {
                new AlertDialogError(Activity, GetString(Resource.String.error), GetString(Resource.String.dialog_error_message), null, null).Show();
                return;
            }

            var shareIntent = new Intent(Intent.ActionSend)
                                .PutExtra(Intent.ExtraStream, screenshotUri)
                                .SetType("image/*");

            StartActivity(Intent.CreateChooser(shareIntent, Resources.GetString(Resource.String.share)));
        }

        private void ShareButtonClickEvent(object sender, EventArgs e)
        {
            // Without the permission, the handler asks for it and stops. Sharing resumes in
            // ReadWritePermissionRequestedEvent when the activity reports the result.
            if (!Activity.HasReadWritePermission())
            {
                Activity.RequestReadWritePermission();
                return;
            }

            ShareTrophy();
        }

        /// <summary>
        /// A denial does nothing; the user can press Share again.
        /// </summary>
        private void ReadWritePermissionRequestedEvent(object sender, bool permissionGranted)
        {
            if (permissionGranted)
            {
                ShareTrophy();
            }
        }

        private void ReturnButtonClickEvent(object sender, EventArgs e)
        {
            if (FromNotification)
            {
				RequestNavigationTo(new JalreMexFragment(), null, true, PririFen.Droid.Code.Activity.TransitionAnimation.SlideRight);
			}
            else
            {
                RequestReturnNavigation();
            }
        }
        #endregion

        #region Fragment overrides

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.WallOfFameFragmentLayout, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Subscribed here and removed in OnStop. Removing first prevents a double subscription
            // when the view is recreated.
            Activity.ReadWritePermissionRequested -= ReadWritePermissionRequestedEvent;
            Activity.ReadWritePermissionRequested += ReadWritePermissionRequestedEvent;

            // A challenge passed in lets the enter transition wait for the image load; otherwise
            // it must be fetched by ID first.
            if (Challenge != null)
            {
                PostponeEnterTransition();
                ApplyData();
            }
            else
            {
                LoadChallengeAsync();
            }          
        }

		public override void OnStop()
		{
			// Unsubscribes so that permission results arriving after the fragment stops do not
			// start a share from it.
			Activity.ReadWritePermissionRequested -= ReadWritePermissionRequestedEvent;

			base.OnStop();
		}

		#endregion
	}
}
