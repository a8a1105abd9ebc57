/*
 * Shows the client's loyalty challenges in one RecyclerView that switches between a card list and
 * a trophy grid with three trophies per row. The fragment fetches the challenges once on a
 * background task and keeps them in Challenges. ApplyData then builds a fresh adapter for
 * whichever tab SelectedChallengeType names. Both adapters put a shared header row with a radio
 * group at position 0, and changing that group sets the tab and calls ApplyData again. Taps on
 * cards or trophies raise adapter events; the fragment finds the challenge by the id stored in the
 * tapped view's Tag and opens a detail fragment. A static transition name links a tapped trophy to
 * the postponed enter transition, which starts once the view is built again and the matching image
 * has loaded.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using FFImageLoading.Views;
using static PririFen.Droid.Code.Activity;
using PririFen.Droid.Code.Components;
using RestaurantApp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unified.Droid.Extensions;
using Android.Text;
using Android.Text.Style;
using static Android.Views.View;
using static AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout;
using static Unified.Droid.Extensions.ImageViewExtension;

namespace PririFen.Droid.Code.Challenges.Fragments
{
    /// <summary>
    /// Holds the cached challenge list and the selected tab while its adapters are replaced whole
    /// on every ApplyData rather than updated.
    /// </summary>
    public class ChallengesFragment : Fragment
    {
        /// <summary>
        /// Says which of the two header tabs is shown; ApplyData reads it to choose between the
        /// card adapter and the trophy grid adapter.
        /// </summary>
        public enum ChallengeTabType
        {
            Challenges = 1,
            WallOfFame = 2
        }
        /// <summary>
        /// Integer codes compared with LoyaltyChallenge.ChallengeType in
        /// ChallengesAdapter.OnBindViewHolder; a challenge whose code has no member here is drawn
        /// by the generic progress branch.
        /// </summary>
        public enum ChallengeType
        {
            InstallApp = 1,
            Fields = 5,
            Top = 7,
            Invite = 8,
            Rank = 9
        }

        /// <summary>
        /// Looked up from View on every access, so it can only be used while the fragment's view
        /// exists, from OnViewCreated on.
        /// </summary>
        private RecyclerView ChallengesRecyclerView => View.FindViewById<RecyclerView>(Resource.Id.challenges_list);
        /// <summary>
        /// Static, so the value set when a trophy is tapped is still there when this fragment's
        /// view is built again. OnViewCreated postpones the enter transition while it is non-empty,
        /// and WallOfFameImageLoadedEvent clears it once the matching image is bound.
        /// </summary>
        private static string SharedTransitionName { get; set; }

        /// <summary>
        /// Null until the first load finishes, and also null if the manager returns null; it is
        /// kept across view recreation so OnViewCreated can skip reloading.
        /// </summary>
        private List<LoyaltyChallenge> Challenges { get; set; }
        /// <summary>
        /// Holds the adapter most recently built by ApplyData, a ChallengesAdapter or a
        /// WallOfFameAdapter depending on SelectedChallengeType.
        /// </summary>
        private RecyclerView.Adapter ChallengesRecyclerViewAdapter { get; set; }
        /// <summary>
        /// Starts on the card list; only the header radio group changes it.
        /// </summary>
        private ChallengeTabType SelectedChallengeType { get; set; } = ChallengeTabType.Challenges;

        /// <summary>
        /// async void so it can be started from OnViewCreated without awaiting. The loading
        /// indicator is shown first, the data is fetched off the UI thread, and the list is then
        /// applied and the indicator hidden back on the UI thread, in that order.
        /// </summary>
        private async void LoadChallengesAsync()
        {
            RunOnUIThread(() =>
            {
                LoadingComponent.ToggleLoading(true);
            }); 

            // The manager call runs on a thread-pool thread so the UI thread is not blocked; its
            // result, which may be null, replaces Challenges before the continuation below runs.
            await Task.Run(() =>
            {
                // The null-conditional keeps a null result from the manager as a null Challenges
                // instead of calling ToList on it.
                Challenges = DroidManager.Instance.LoyaltyManager.GetClientChallenges(false)?.ToList();
            });

            // ApplyData touches views, so it has to run on the UI thread; a null Challenges leaves
            // only the header row.
            RunOnUIThread(() =>
            {
                ApplyData();

                LoadingComponent.ToggleLoading(false);
            });
        }
        /// <summary>
        /// Builds a new adapter from Challenges for the current tab, subscribes the fragment's
        /// handlers to its events, and sets it on the RecyclerView with a new LinearLayoutManager.
        /// It is called after loading, on view recreation when data is cached, and on every tab
        /// change.
        /// </summary>
        private void ApplyData()
        {
            if (SelectedChallengeType == ChallengeTabType.WallOfFame)
            {
                // The grid shows only challenges with Trophie set, and those with the most
                // ChallengesTrophies come first. A null trophy collection gives a null key, which
                // sorts after every count in a descending order.
                ChallengesRecyclerViewAdapter = new ChallengesFragment.WallOfFameAdapter(Activity)
                {
                    Challenges = Challenges?.Where(q => q.Trophie)?
                        .OrderByDescending(q => q.ChallengesTrophies?.Count())?
                        .ToList()
                };
                (ChallengesRecyclerViewAdapter as WallOfFameAdapter).WallOfFameButtonClick += WallOfFameButtonClickEvent;
                (ChallengesRecyclerViewAdapter as WallOfFameAdapter).WallOfFameImageLoaded += WallOfFameImageLoadedEvent;
                (ChallengesRecyclerViewAdapter as WallOfFameAdapter).ChallengeTypeRadioGroupCheckedChanged += ChallengeTypeRadioGroupCheckedChangedEvent;
            }
            else
            {
                // OrderByDescending on !IsCompleted puts unfinished challenges (key true) before
                // completed ones (key false). The sort is stable, so the order from the manager is
                // kept inside each group.
                ChallengesRecyclerViewAdapter = new ChallengesFragment.ChallengesAdapter(Activity)
                {
                    Challenges = Challenges?.OrderByDescending(query => !query.IsCompleted).ToList()
                };
                (ChallengesRecyclerViewAdapter as ChallengesAdapter).ChallengeButtonClick += ChallengeButtonClickEvent;
                (ChallengesRecyclerViewAdapter as ChallengesAdapter).ChallengeTypeRadioGroupCheckedChanged += ChallengeTypeRadioGroupCheckedChangedEvent;
            }

            ChallengesRecyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            ChallengesRecyclerView.SetAdapter(ChallengesRecyclerViewAdapter);
        }

        /// <summary>
        /// Raised by the header radio group of either adapter. Any checked id other than the
        /// wall-of-fame button falls back to the card list, and the whole adapter is then rebuilt.
        /// </summary>
        private void ChallengeTypeRadioGroupCheckedChangedEvent(object sender, RadioGroup.CheckedChangeEventArgs e)
        {
            if (e.CheckedId == Resource.Id.challenges_header_wall_of_fame_button)
                SelectedChallengeType = ChallengeTabType.WallOfFame;
            else
                SelectedChallengeType = ChallengeTabType.Challenges;

            // The header's Bind detaches this handler before calling Check, so the header bound by
            // the new adapter does not raise another change event and start a loop.
            ApplyData();
        }
        /// <summary>
        /// Handles a tap on a card's button. ChallengesAdapter.OnBindViewHolder put the challenge
        /// id on the button's Tag, and that id is matched against Challenges.
        /// </summary>
        private void ChallengeButtonClickEvent(object sender, EventArgs e)
        {
            var id = ((long?)((sender as Button)?.Tag));
            var challenge = Challenges.FirstOrDefault(q => q.Id == id);
            // A tag that matches no loaded challenge is ignored.
            if (challenge != null)
            {
                RequestNavigationTo(new ChallengeFragment(challenge), transitionAnimation: TransitionAnimation.SlideRight);
            }
        }
        /// <summary>
        /// Handles a tap on a trophy slot. The id comes from the ImageButton's Tag set in
        /// WallOfFameAdapter.OnBindViewHolder; empty slots have had this handler removed, so they
        /// never reach it.
        /// </summary>
        private void WallOfFameButtonClickEvent(object sender, EventArgs e)
        {
            var id = ((long?)((sender as ImageButton)?.Tag));
            var challenge = Challenges.FirstOrDefault(q => q.Id == id);

            if (challenge == null)
                return;

            // A trophy counts as earned only if some entry has a DateCompleted in a year after
            // 1910. A null collection, null dates or dates in 1910 or earlier all lead to the
            // plain challenge fragment below.
            if (challenge.ChallengesTrophies?.Any(x => x.DateCompleted?.Year > 1910) == true)
            {
                var image = (sender as ImageButton);
                // The tapped button's TransitionName, which is ChallengeImageTransition_ followed
                // by the id, is remembered statically so that on return the list can wait for this
                // same image before starting the enter transition.
                SharedTransitionName = image.TransitionName;
                var wallOfFameFragment = new WallOfFameFragment(challenge);
                // The tapped ImageButton is passed as the shared element, so its image is what
                // links the two screens in the transition.
                RequestNavigationTo(wallOfFameFragment, transitionAnimation: TransitionAnimation.SlideRight, sharedElement: image);
            }
            else
                RequestNavigationTo(new ChallengeFragment(challenge), transitionAnimation: TransitionAnimation.SlideRight);
        }
        /// <summary>
        /// Passed to LoadImage as afterBinding for every filled trophy slot. Only the image whose
        /// TransitionName matches the remembered one starts the postponed enter transition, and
        /// clearing the name afterwards makes later image loads do nothing here.
        /// </summary>
        private void WallOfFameImageLoadedEvent(object sender, EventArgs e)
        {
            if ((sender as ImageButton).TransitionName == ChallengesFragment.SharedTransitionName)
            {
                StartPostponedEnterTransition();
                ChallengesFragment.SharedTransitionName = null;
            }
        }

        /// <summary>
        /// Only inflates the layout; all wiring happens in OnViewCreated, once View can be
        /// searched.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.ChallengesFragmentLayout, container, false);
        }
        /// <summary>
        /// Runs each time the view is built, including on return from a detail fragment; an already
        /// loaded non-empty list is applied at once, otherwise a load starts.
        /// </summary>
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Marks the challenges item in the shared footer for this screen.
            EnableFooterComponent(FooterComponent.NavigationItems.Challenges);

            // An empty list counts as not loaded, so a client with no challenges is fetched again
            // every time the view is created.
            if (Challenges?.Any() == true)
            {
                // Postponing only when a trophy was tapped keeps the shared image transition from
                // starting before the target image is bound; WallOfFameImageLoadedEvent resumes
                // it.
                if (!string.IsNullOrWhiteSpace(SharedTransitionName))
                    PostponeEnterTransition();

                ApplyData();
            }
            else
                LoadChallengesAsync();
        }

        #region RecyclerView Adapters

        /// <summary>
        /// Used by both adapters for row 0: a subtitle and a two-button radio group that switches
        /// tabs.
        /// </summary>
        private class ChallengesHeaderViewHolder : RecyclerView.ViewHolder
        {
            public TextView SubtitleTextView { get; set; }
            public RadioGroup ChallengeTypeRadioGroup { get; set; }
            public RadioButton ChallengesButton { get; set; }
            public RadioButton WallOfFameButton { get; set; }

            /// <summary>
            /// Finds the header views once; Bind reads the radio buttons' ids back to check the
            /// right one.
            /// </summary>
            public ChallengesHeaderViewHolder(View itemView) : base(itemView)
            {
                SubtitleTextView = itemView.FindViewById<TextView>(Resource.Id.challenges_header_subtitle);
                ChallengeTypeRadioGroup = itemView.FindViewById<RadioGroup>(Resource.Id.challenges_header_challenge_type_selection);
                ChallengesButton = itemView.FindViewById<RadioButton>(Resource.Id.challenges_header_challenges_button);
                WallOfFameButton = itemView.FindViewById<RadioButton>(Resource.Id.challenges_header_wall_of_fame_button);
            }
            /// <summary>
            /// isChallenges picks both the subtitle string and which radio button shows as checked.
            /// The handler passed in is the adapter's event, which carries the fragment's
            /// ChallengeTypeRadioGroupCheckedChangedEvent.
            /// </summary>
            public void Bind(Activity activity, System.EventHandler<RadioGroup.CheckedChangeEventArgs> challengeTypeRadioGroupCheckChangedEvent, bool isChallenges)
            {
                var title = activity.GetString(isChallenges ? Resource.String.challenges_header_challenges_subtitle : Resource.String.challenges_header_wall_of_fame_subtitle);

                SubtitleTextView.Text = title;
                // Detaching before Check and reattaching after keeps the programmatic check from
                // firing the handler, which would rebuild the adapter and bind this header again.
                // Removing first also keeps the handler from being attached twice when the header
                // is bound again.
                ChallengeTypeRadioGroup.CheckedChange -= challengeTypeRadioGroupCheckChangedEvent;
                ChallengeTypeRadioGroup.Check(isChallenges ? ChallengesButton.Id : WallOfFameButton.Id);
                ChallengeTypeRadioGroup.CheckedChange += challengeTypeRadioGroupCheckChangedEvent;
            }
        }

        /// <summary>
        /// Card list adapter: row 0 is the header, and row n (n at least 1) shows Challenges[n -
        /// 1].
        /// </summary>
        private class ChallengesAdapter : RecyclerView.Adapter
        {
            /// <summary>
            /// Row kinds; Header is only ever returned for position 0.
            /// </summary>
            enum ViewType
            {
                Header = 1,
                Item = 2
            }

            /// <summary>
            /// Set once by ApplyData in the object initializer; it may be null, and then only the
            /// header row is shown.
            /// </summary>
            public List<LoyaltyChallenge> Challenges { get; set; }
            /// <summary>
            /// Used for string resources and as the context for image loading.
            /// </summary>
            private Activity Activity { get; set; }

            /// <summary>
            /// Attached directly as the Click handler of each card button, so the sender the
            /// fragment sees is the Button whose Tag holds the challenge id.
            /// </summary>
            public event EventHandler ChallengeButtonClick;
            public event EventHandler<RadioGroup.CheckedChangeEventArgs> ChallengeTypeRadioGroupCheckedChanged;

            public ChallengesAdapter(Activity activity)
            {
                Activity = activity;
            }

            /// <summary>
            /// Colors value in two parts split at the first occurrence of splitValue. The text
            /// before it gets the purple color, or Color_1 when sameColor is set. When doGrayColor
            /// is set, the separator and the rest get the disabled gray, or Color_1 when sameColor
            /// is set. For "3/10" split on "/", index 1 gives "3" in the first color and "/10" in
            /// the second. Callers pass a separator that appears in value.
            /// </summary>
            private SpannableString GetProgressString(string value, string splitValue, bool doGrayColor, bool sameColor = false)
            {
                SpannableString spannableString = new SpannableString(value);
                var splitPosition = value.IndexOf(splitValue);

                spannableString.SetSpan(new ForegroundColorSpan(sameColor ? DroidManager.Configuration.AppConfig.Color_1 : Utils.PurpleColor), 0, splitPosition, SpanTypes.ExclusiveExclusive);

                if (doGrayColor)
                    spannableString.SetSpan(new ForegroundColorSpan(sameColor ? DroidManager.Configuration.AppConfig.Color_1 : Utils.DisableImageGrayColor), splitPosition, value.Length, SpanTypes.ExclusiveExclusive);

                return spannableString;
            }

            /// <summary>
            /// One extra row for the header, so a null or empty list gives a count of 1.
            /// </summary>
            public override int ItemCount => (Challenges?.Count ?? 0) + 1;

            /// <summary>
            /// Rows are reused for other challenges, so each branch sets the visibility and text of
            /// the views it uses rather than relying on layout defaults. The completed or
            /// not-completed styling after the branches then overrides colors and some visibility.
            /// </summary>
            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                // First row is always the Header
                if (position == 0)
                {
                    (holder as ChallengesHeaderViewHolder).Bind(Activity, ChallengeTypeRadioGroupCheckedChanged, true);
                    return;
                }

                // Shifted by one because the header takes position 0.
                var actualPosition = position - 1;
                var challenge = Challenges[actualPosition];
                var itemViewHolder = holder as ChallengeViewHolder;

                // Only a non-empty Image starts a load; otherwise the image view is left as it is.
                if (!string.IsNullOrEmpty(challenge.Image))
                {
                    itemViewHolder.ChallengeImageView.LoadImage(Activity,
                        challenge.Image,
                        size: "c_fit");
                }

                // Consumption details are cleared first because only the InstallApp branch shows
                // them, and a reused holder may still carry them from such a row.
                itemViewHolder.ConsumptionLinearLayout.Visibility = ViewStates.Gone;
                itemViewHolder.ConsumptionTextView.Text = string.Empty;
                itemViewHolder.ConsumptionTextValue.Text = string.Empty;

                // Top challenges show how far the month has run. Take now as 10 March 14:00: the
                // end point is 1 April at midnight and the difference is about 21.4 days,
                // truncated to 21. March has 31 days, so the bar shows 10 out of 31 and the text
                // shows 21 days.
                if (challenge.ChallengeType == (int)ChallengeType.Top)
                {
                    var now = DateTime.Now;
                    // This is midnight on the first day of the following month; AddMonths rolls
                    // December into January of the next year.
                    var lastDayOfMonth = new DateTime(now.Year, now.Month, 1).AddMonths(1);

                    var diff = lastDayOfMonth - now;

                    var days = (int)diff.TotalDays;
                    // One day back from that point is the last date of the current month, whose
                    // Day is the month's length and becomes the bar's maximum.
                    var lastDayMonth = lastDayOfMonth.AddDays(-1).Day;

                    itemViewHolder.ProgressBarView.Visibility = ViewStates.Visible;
                    itemViewHolder.ProgressBarView.Max = lastDayMonth;
                    itemViewHolder.ProgressBarView.Progress = lastDayMonth - days;

                    itemViewHolder.ProgressTextLabelView.Text = Activity.GetString(Resource.String.challenges_miss);
                    // With a completed-progress color configured, the text is plain and colored as
                    // a whole. Otherwise GetProgressString splits the text at the first space into
                    // two colored parts, with no gray part.
                    if (DroidManager.Configuration.AppConfig.ChallengesPageConfig.ChallengeCompletedProgressTextColor != null)
                    {
                        itemViewHolder.ProgressTextView.Text = string.Format(Activity.GetString(Resource.String.challenges_miss_days), days);
                        if (challenge.IsCompleted)
                            itemViewHolder.ProgressTextView.SetTextColor(DroidManager.Configuration.AppConfig.ChallengesPageConfig.ChallengeCompletedProgressTextColor.Value);
                        else
                            itemViewHolder.ProgressTextView.SetTextColor(DroidManager.Configuration.AppConfig.Color_1);
                    }
                    else
                        itemViewHolder.ProgressTextView.SetText(GetProgressString(String.Format(Activity.GetString(Resource.String.challenges_miss_days), days), " ", false), TextView.BufferType.Spannable);

                    // Top cards take their name from a string resource, not from the challenge
                    // title.
                    itemViewHolder.NameTextView.Text = Activity.GetString(Resource.String.challenges_challenge_top_name);

                    itemViewHolder.PositionLinearLayout.Visibility = ViewStates.Visible;
                    itemViewHolder.ProgressLinearLayout.Visibility = ViewStates.Visible;

                    if (DroidManager.Configuration.AppConfig.ChallengesPageConfig.ChallengeCompletedPositionTextColor != null)
                    {
                        // TargetCount is shown as the position; values of 999 and above appear as
                        // "+999".
                        itemViewHolder.PositionTextView.Text = string.Format(Activity.GetString(Resource.String.challenges_position), challenge.TargetCount < 999 ? challenge.TargetCount.ToString() : "+999");
                        if (challenge.IsCompleted)
                            itemViewHolder.PositionTextView.SetTextColor(DroidManager.Configuration.AppConfig.ChallengesPageConfig.ChallengeCompletedPositionTextColor.Value);
                        else
                            itemViewHolder.PositionTextView.SetTextColor(DroidManager.Configuration.AppConfig.Color_1);
                    }
                    else
                        itemViewHolder.PositionTextView.SetText(GetProgressString(String.Format(Activity.GetString(Resource.String.challenges_position), challenge.TargetCount < 999 ? challenge.TargetCount.ToString() : "+999"), " ", false), TextView.BufferType.Spannable);

                    // The offer text is the PrizePoints value formatted into a string resource.
                    itemViewHolder.OfferTextView.Text = string.Format(Activity.GetString(Resource.String.challenges_delta_offer), challenge.PrizePoints);
                }
                else if (challenge.ChallengeType == (int)ChallengeType.Invite)
                {
                    // Invite cards hide the bar, the progress row and the position row, and show
                    // only the title and an offer formatted with PrizePoints.
                    itemViewHolder.ProgressBarView.Visibility = ViewStates.Gone;
                    itemViewHolder.ProgressLinearLayout.Visibility = ViewStates.Gone;
                    itemViewHolder.PositionLinearLayout.Visibility = ViewStates.Gone;
                    itemViewHolder.NameTextView.Text = challenge.Title;
                    itemViewHolder.OfferTextView.Text = string.Format(Activity.GetString(Resource.String.challenges_delta_offer_friends), challenge.PrizePoints);
                }
                else if (challenge.ChallengeType == (int)ChallengeType.InstallApp)
                {
                    // InstallApp shows a bar and counter only when the challenge has at least one
                    // target; a null or empty ChallengesTargets hides both.
                    itemViewHolder.ProgressBarView.Visibility = challenge.ChallengesTargets?.Any() == true ? ViewStates.Visible : ViewStates.Gone;
                    itemViewHolder.ProgressLinearLayout.Visibility = challenge.ChallengesTargets?.Any() == true ? ViewStates.Visible : ViewStates.Gone;
                    itemViewHolder.PositionLinearLayout.Visibility = ViewStates.Gone;
                    itemViewHolder.NameTextView.Text = challenge.Title;
                    // A null ShortDescription becomes an empty string, so no text from a reused
                    // row remains.
                    itemViewHolder.OfferTextView.Text = challenge.ShortDescription ?? "";

                    if (challenge.ChallengesTargets?.Any() == true)
                    {
                        itemViewHolder.ProgressBarView.Max = challenge.TargetCount;
                        itemViewHolder.ProgressBarView.Progress = challenge.TargetProgress;
                        // Without a configured color, the counter, for example "4/5", is split at
                        // "/". For a completed challenge, both parts use Color_1 through the
                        // sameColor flag.
                        if (DroidManager.Configuration.AppConfig.ChallengesPageConfig.ChallengeCompletedProgressTextColor != null)
                        {
                            itemViewHolder.ProgressTextView.Text = $"{challenge.TargetProgress}/{challenge.TargetCount}";
                            if (challenge.IsCompleted)
                                itemViewHolder.ProgressTextView.SetTextColor(DroidManager.Configuration.AppConfig.ChallengesPageConfig.ChallengeCompletedProgressTextColor.Value);
                            else
                                itemViewHolder.ProgressTextView.SetTextColor(DroidManager.Configuration.AppConfig.Color_1);
                        }
                        else
                            itemViewHolder.ProgressTextView.SetText(GetProgressString($"{challenge.TargetProgress}/{challenge.TargetCount}", "/", true, challenge.IsCompleted), TextView.BufferType.Spannable);
                    }

                    // The consumption row appears only for completed InstallApp challenges. It
                    // shows the first trophy's DateCompleted as day-month-year, or "--" when there
                    // is no trophy or no date.
                    itemViewHolder.ConsumptionLinearLayout.Visibility = challenge.IsCompleted ? ViewStates.Visible : ViewStates.Gone;
                    itemViewHolder.ConsumptionTextView.Text = challenge.IsCompleted ? Activity.GetString(Resource.String.challenges_consumption) : string.Empty;
                    itemViewHolder.ConsumptionTextValue.Text = challenge.IsCompleted ? (challenge.ChallengesTrophies?.FirstOrDefault()?.DateCompleted?.ToString("dd-MM-yyyy") ?? "--") : "--";
                }
                else if (challenge.ChallengeType == (int)ChallengeType.Fields)
                {
                    // Fields challenges show a labelled bar of TargetProgress out of TargetCount
                    // and a points offer, with no position row.
                    itemViewHolder.ProgressLinearLayout.Visibility = ViewStates.Visible;
                    itemViewHolder.ProgressBarView.Visibility = ViewStates.Visible;
                    itemViewHolder.ProgressTextLabelView.Text = Activity.GetString(Resource.String.progress);
                    itemViewHolder.ProgressBarView.Max = challenge.TargetCount;
                    itemViewHolder.ProgressBarView.Progress = challenge.TargetProgress;
                    itemViewHolder.PositionLinearLayout.Visibility = ViewStates.Gone;
                    itemViewHolder.NameTextView.Text = challenge.Title;
                    itemViewHolder.OfferTextView.Text = string.Format(Activity.GetString(Resource.String.challenges_delta_offer), challenge.PrizePoints);

                    if (DroidManager.Configuration.AppConfig.ChallengesPageConfig.ChallengeCompletedProgressTextColor != null)
                    {
                        itemViewHolder.ProgressTextView.Text = $"{challenge.TargetProgress}/{challenge.TargetCount}";
                        if (challenge.IsCompleted)
                            itemViewHolder.ProgressTextView.SetTextColor(DroidManager.Configuration.AppConfig.ChallengesPageConfig.ChallengeCompletedProgressTextColor.Value);
                        else
                            itemViewHolder.ProgressTextView.SetTextColor(DroidManager.Configuration.AppConfig.Color_1);
                    }
                    else
                        itemViewHolder.ProgressTextView.SetText(GetProgressString($"{challenge.TargetProgress}/{challenge.TargetCount}", "/", true, challenge.IsCompleted), TextView.BufferType.Spannable);
                }
                else if (challenge.ChallengeType == (int)ChallengeType.Rank)
                {
                    itemViewHolder.ProgressBarView.Max = challenge.TargetCount;
                    itemViewHolder.ProgressBarView.Progress = challenge.TargetProgress;
                    itemViewHolder.ProgressBarView.Visibility = ViewStates.Visible;
                    // Rank challenges label the bar with the RankKevel value formatted into a
                    // string resource.
                    itemViewHolder.ProgressTextLabelView.Text = string.Format(Activity.GetString(Resource.String.challenges_rank), challenge.RankKevel);
                    itemViewHolder.PositionLinearLayout.Visibility = ViewStates.Gone;
                    itemViewHolder.ProgressLinearLayout.Visibility = ViewStates.Visible;
                    itemViewHolder.NameTextView.Text = challenge.Title;

                    if (DroidManager.Configuration.AppConfig.ChallengesPageConfig.ChallengeCompletedProgressTextColor != null)
                    {
                        // The counter comes from a string resource with progress and target as
                        // arguments. In the span case it is split at "/", and sameColor is not
                        // passed, so completion does not change the two colors.
                        itemViewHolder.ProgressTextView.Text = string.Format(Activity.GetString(Resource.String.challenges_delta_rank), challenge.TargetProgress, challenge.TargetCount);
                        if (challenge.IsCompleted)
                            itemViewHolder.ProgressTextView.SetTextColor(DroidManager.Configuration.AppConfig.ChallengesPageConfig.ChallengeCompletedProgressTextColor.Value);
                        else
                            itemViewHolder.ProgressTextView.SetTextColor(DroidManager.Configuration.AppConfig.Color_1);
                    }
                    else
                        itemViewHolder.ProgressTextView.SetText(GetProgressString(String.Format(Activity.GetString(Resource.String.challenges_delta_rank), challenge.TargetProgress, challenge.TargetCount), "/", true), TextView.BufferType.Spannable);

                    itemViewHolder.OfferTextView.Text = string.Format(Activity.GetString(Resource.String.challenges_delta_offer), challenge.PrizePoints);
                }
                else
                {
                    // Any other type code, including values with no member in ChallengeType, falls
                    // here and gets the generic progress layout.
                    itemViewHolder.ProgressBarView.Visibility = ViewStates.Visible;
                    itemViewHolder.ProgressBarView.Max = challenge.TargetCount;
                    itemViewHolder.ProgressBarView.Progress = challenge.TargetProgress;
                    itemViewHolder.ProgressTextLabelView.Text = Activity.GetString(Resource.String.progress);
                    itemViewHolder.PositionLinearLayout.Visibility = ViewStates.Gone;
                    itemViewHolder.ProgressLinearLayout.Visibility = ViewStates.Visible;
                    itemViewHolder.NameTextView.Text = challenge.Title;
                    itemViewHolder.OfferTextView.Text = string.Format(Activity.GetString(Resource.String.challenges_delta_offer), challenge.PrizePoints);

                    if (DroidManager.Configuration.AppConfig.ChallengesPageConfig.ChallengeCompletedProgressTextColor != null)
                    {
                        itemViewHolder.ProgressTextView.Text = $"{challenge.TargetProgress}/{challenge.TargetCount}";
                        if (challenge.IsCompleted)
                            itemViewHolder.ProgressTextView.SetTextColor(DroidManager.Configuration.AppConfig.ChallengesPageConfig.ChallengeCompletedProgressTextColor.Value);
                        else
                            itemViewHolder.ProgressTextView.SetTextColor(DroidManager.Configuration.AppConfig.Color_1);
                    }
                    else
                        itemViewHolder.ProgressTextView.SetText(GetProgressString($"{challenge.TargetProgress}/{challenge.TargetCount}", "/", true, challenge.IsCompleted), TextView.BufferType.Spannable);
                }

                // Completion styling runs after the type branch and overrides colors set there.
                // Most properties set here are set again in the else branch, so a reused row
                // switches between the two looks.
                if (challenge.IsCompleted)
                {
                    itemViewHolder.ChallengeTopLayout.SetBackgroundResource(Resource.Drawable.challenge_completed_card_background);
                    itemViewHolder.ChallengeImageView.SetColorFilter(DroidManager.Configuration.AppConfig.ChallengesPageConfig.ChallengeCompletedColor);
                    itemViewHolder.NameTextView.SetTextColor(DroidManager.Configuration.AppConfig.ChallengesPageConfig.ChallengeCompletedColor);
                    // When progress is not shown for completed challenges, the bar is hidden,
                    // which overrides the visibility the type branch chose.
                    if (DroidManager.Configuration.AppConfig.ChallengesPageConfig.ShowProgressOnChallengeCompleted)
                        itemViewHolder.ProgressBarView.ProgressTintList = Android.Content.Res.ColorStateList.ValueOf(DroidManager.Configuration.AppConfig.Color_1);
                    else
                        itemViewHolder.ProgressBarView.Visibility = ViewStates.Gone;

                    // The label colors change only when the matching completed text color is
                    // configured; otherwise they keep what the row had.
                    if (DroidManager.Configuration.AppConfig.ChallengesPageConfig.ChallengeCompletedProgressTextColor != null)
                        itemViewHolder.ProgressTextLabelView.SetTextColor(DroidManager.Configuration.AppConfig.ChallengesPageConfig.ChallengeCompletedProgressTextColor.Value);
                    if (DroidManager.Configuration.AppConfig.ChallengesPageConfig.ChallengeCompletedPositionTextColor != null)
                        itemViewHolder.PositionLabelTextView.SetTextColor(DroidManager.Configuration.AppConfig.ChallengesPageConfig.ChallengeCompletedPositionTextColor.Value);
                    itemViewHolder.TopDivider.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(DroidManager.Configuration.AppConfig.ChallengesPageConfig.ChallengeCompletedColor);
                    itemViewHolder.BottomDivider.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(DroidManager.Configuration.AppConfig.ChallengesPageConfig.ChallengeCompletedColor);
                    itemViewHolder.OfferLabelTextView.SetTextColor(DroidManager.Configuration.AppConfig.ChallengesPageConfig.ChallengeCompletedColor);
                    // The offer label is struck through only under this setting, but the offer
                    // value is always struck through for completed challenges.
                    if (DroidManager.Configuration.AppConfig.ChallengesPageConfig.StrikethroughtOfferLabelTextOnChallengeCompleted)
                        Utils.SetStrikethrough(itemViewHolder.OfferLabelTextView, true);
                    Utils.SetStrikethrough(itemViewHolder.OfferTextView, true);
                    itemViewHolder.OfferTextView.SetTextColor(DroidManager.Configuration.AppConfig.ChallengesPageConfig.ChallengeCompletedColor);
                    // The forward drawable goes to whichever of the two forward views is visible;
                    // this method never changes their visibility.
                    if (itemViewHolder.ForwardImageView.Visibility == ViewStates.Visible)
                        itemViewHolder.ForwardImageView.SetImageDrawable(DroidManager.Configuration.AppConfig.ChallengesPageConfig.ChallengeCompletedCardForwardImageDrawable);
                    else
                        itemViewHolder.ForwardTopImageView.SetImageDrawable(DroidManager.Configuration.AppConfig.ChallengesPageConfig.ChallengeCompletedCardForwardImageDrawable);

                    // Consumption colors are applied only when the InstallApp branch made that row
                    // visible.
                    if (itemViewHolder.ConsumptionLinearLayout.Visibility == ViewStates.Visible)
                    {
                        itemViewHolder.ConsumptionTextView.SetTextColor(DroidManager.Configuration.AppConfig.ChallengesPageConfig.ChallengeCompletedColor);
                        itemViewHolder.ConsumptionTextValue.SetTextColor(DroidManager.Configuration.AppConfig.ChallengesPageConfig.ChallengeCompletedColor);
                        itemViewHolder.ConsumptionDivider.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(DroidManager.Configuration.AppConfig.ChallengesPageConfig.ChallengeCompletedColor);
                    }
                }
                else
                {
                    itemViewHolder.ChallengeTopLayout.SetBackgroundResource(Resource.Drawable.challenge_card_background);
                    itemViewHolder.ChallengeImageView.SetColorFilter(DroidManager.Configuration.AppConfig.Color_1);
                    itemViewHolder.NameTextView.SetTextColor(DroidManager.Configuration.AppConfig.ChallengesPageConfig.ChallengeCardNameTextColor);
                    // Invite and InstallApp set their own bar visibility above, so only other
                    // types are made visible here. This undoes a bar hidden by the completed
                    // styling of a reused row.
                    if (challenge.ChallengeType != (int)ChallengeType.Invite && challenge.ChallengeType != (int)ChallengeType.InstallApp)
                        itemViewHolder.ProgressBarView.Visibility = ViewStates.Visible;
                    itemViewHolder.ProgressBarView.ProgressTintList = Android.Content.Res.ColorStateList.ValueOf(DroidManager.Configuration.AppConfig.ProgressColor);
                    itemViewHolder.ProgressTextLabelView.SetTextColor(DroidManager.Configuration.AppConfig.Color_1);
                    itemViewHolder.PositionLabelTextView.SetTextColor(DroidManager.Configuration.AppConfig.Color_1);
                    itemViewHolder.TopDivider.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(DroidManager.Configuration.AppConfig.DividerConfig.Type3_Color);
                    itemViewHolder.BottomDivider.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(DroidManager.Configuration.AppConfig.DividerConfig.Type3_Color);
                    itemViewHolder.OfferLabelTextView.SetTextColor(DroidManager.Configuration.AppConfig.Color_1);
                    // The label strike is cleared under the same setting that applies it in the
                    // completed branch.
                    if (DroidManager.Configuration.AppConfig.ChallengesPageConfig.StrikethroughtOfferLabelTextOnChallengeCompleted)
                        Utils.SetStrikethrough(itemViewHolder.OfferLabelTextView, false);
                    // The offer strike is always cleared, matching the completed branch, which
                    // always sets it.
                    Utils.SetStrikethrough(itemViewHolder.OfferTextView, false);
                    itemViewHolder.OfferTextView.SetTextColor(DroidManager.Configuration.AppConfig.Color_1);
                    if (itemViewHolder.ForwardImageView.Visibility == ViewStates.Visible)
                        itemViewHolder.ForwardImageView.SetImageDrawable(DroidManager.Configuration.AppConfig.ChallengesPageConfig.ChallengeCardForwardImageDrawable);
                    else
                        itemViewHolder.ForwardTopImageView.SetImageDrawable(DroidManager.Configuration.AppConfig.ChallengesPageConfig.ChallengeCardForwardImageDrawable);

                    if (itemViewHolder.ConsumptionLinearLayout.Visibility == ViewStates.Visible)
                    {
                        itemViewHolder.ConsumptionTextView.SetTextColor(DroidManager.Configuration.AppConfig.Color_1);
                        itemViewHolder.ConsumptionTextValue.SetTextColor(DroidManager.Configuration.AppConfig.Color_1);
                        itemViewHolder.ConsumptionDivider.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(DroidManager.Configuration.AppConfig.DividerConfig.Type3_Color);
                    }
                }

                // The id on the Tag is how the fragment's click handler finds this challenge.
                // Removing the handler before adding it keeps a rebound holder from calling it
                // twice per tap.
                itemViewHolder.ChallengeButton.Tag = challenge.Id;
                itemViewHolder.ChallengeButton.Click -= ChallengeButtonClick;
                itemViewHolder.ChallengeButton.Click += ChallengeButtonClick;
            }

            /// <summary>
            /// Position 0 is the header, and every other position is a card.
            /// </summary>
            public override int GetItemViewType(int position)
            {
                if (position == 0)
                    return (int)ViewType.Header;

                return (int)ViewType.Item;
            }
            /// <summary>
            /// viewType is one of the values GetItemViewType returns; any value other than Header
            /// produces a card holder.
            /// </summary>
            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                var viewHolder = (ViewType)viewType;
                if (viewHolder == ViewType.Header)
                {
                    var header = LayoutInflater.From(parent.Context)
                       .Inflate(Resource.Layout.ChallengesHeaderTemplate, parent, false);
                    return new ChallengesHeaderViewHolder(header);
                }

                var item = LayoutInflater.From(parent.Context)
                    .Inflate(Resource.Layout.ChallengeItemTemplate, parent, false);
                return new ChallengeViewHolder(item);
            }
        }

        /// <summary>
        /// Caches the views of a card once per inflated row, so binding does not search the layout
        /// again.
        /// </summary>
        private class ChallengeViewHolder : RecyclerView.ViewHolder
        {
            public RelativeLayout ChallengeTopLayout { get; set; }
            public ImageView ChallengeImageView { get; set; }
            public TextView NameTextView { get; set; }
            public RelativeLayout ProgressLinearLayout { get; set; }
            public ProgressBar ProgressBarView { get; set; }
            public TextView ProgressTextLabelView { get; set; }
            public TextView ProgressTextView { get; set; }
            public LinearLayout PositionLinearLayout { get; set; }
            public View TopDivider { get; set; }
            public TextView PositionLabelTextView { get; set; }
            public TextView PositionTextView { get; set; }
            public View BottomDivider { get; set; }
            public TextView OfferLabelTextView { get; set; }
            public TextView OfferTextView { get; set; }
            public ImageView ForwardImageView { get; set; }
            public ImageView ForwardTopImageView { get; set; }
            public Button ChallengeButton { get; set; }
            public LinearLayout ConsumptionLinearLayout { get; set; }
            public View ConsumptionDivider { get; set; }
            public TextView ConsumptionTextView { get; set; }
            public TextView ConsumptionTextValue { get; set; }

            public ChallengeViewHolder(View itemView) : base(itemView)
            {
                ChallengeTopLayout = itemView.FindViewById<RelativeLayout>(Resource.Id.challenge_item_top_layout);
                ChallengeImageView = itemView.FindViewById<ImageView>(Resource.Id.challenge_item_icon);
                NameTextView = itemView.FindViewById<TextView>(Resource.Id.challenge_item_name);
                ProgressLinearLayout = itemView.FindViewById<RelativeLayout>(Resource.Id.challenge_item_progress_layout);
                ProgressBarView = itemView.FindViewById<ProgressBar>(Resource.Id.challenge_item_progressbar);
                ProgressTextLabelView = itemView.FindViewById<TextView>(Resource.Id.challenge_item_progress_text);
                ProgressTextView = itemView.FindViewById<TextView>(Resource.Id.challenge_item_progress_value);
                TopDivider = itemView.FindViewById<View>(Resource.Id.challenge_item_divider_top);
                PositionLinearLayout = itemView.FindViewById<LinearLayout>(Resource.Id.challenge_item_position_layout);
                PositionLabelTextView = itemView.FindViewById<TextView>(Resource.Id.challenge_item_position_text);
                PositionTextView = itemView.FindViewById<TextView>(Resource.Id.challenge_item_position);
                BottomDivider = itemView.FindViewById<View>(Resource.Id.challenge_item_divider_bottom);
                OfferLabelTextView = itemView.FindViewById<TextView>(Resource.Id.challenge_item_offer_text);
                OfferTextView = itemView.FindViewById<TextView>(Resource.Id.challenge_item_offer);
                ForwardImageView = itemView.FindViewById<ImageView>(Resource.Id.challenge_item_forward);
                ForwardTopImageView = itemView.FindViewById<ImageView>(Resource.Id.challenge_item_forward_top);
                ChallengeButton = itemView.FindViewById<Button>(Resource.Id.challenge_item_button);
                ConsumptionLinearLayout = itemView.FindViewById<LinearLayout>(Resource.Id.challenge_item_consumption_layout);
                ConsumptionDivider = itemView.FindViewById<View>(Resource.Id.challenge_consumption_divider);
                ConsumptionTextView = itemView.FindViewById<TextView>(Resource.Id.challenge_item_consumption_text);
                ConsumptionTextValue = itemView.FindViewById<TextView>(Resource.Id.challenge_item_consumption);
            }
        }

        /// <summary>
        /// Trophy grid adapter: row 0 is the header, and each later row shows up to three
        /// challenges side by side.
        /// </summary>
        private class WallOfFameAdapter : RecyclerView.Adapter
        {
            enum ViewType
            {
                Header = 1,
                Item = 2
            }

            /// <summary>
            /// Set once by ApplyData, already filtered to trophies and sorted; may be null.
            /// </summary>
            public List<LoyaltyChallenge> Challenges { get; set; }
            private Activity Activity { get; set; }

            /// <summary>
            /// Attached directly as the Click handler of each filled slot, so the sender the
            /// fragment sees is the tapped ImageButton.
            /// </summary>
            public event EventHandler WallOfFameButtonClick;
            /// <summary>
            /// The adapter never raises this itself; it is handed to LoadImage for each filled
            /// slot.
            /// </summary>
            public event EventHandler WallOfFameImageLoaded;
            public event EventHandler<RadioGroup.CheckedChangeEventArgs> ChallengeTypeRadioGroupCheckedChanged;

            public WallOfFameAdapter(Activity activity)
            {
                Activity = activity;
            }

            /// <summary>
            /// A null or empty list leaves only the header. Otherwise the count is the number of
            /// challenges divided by three, rounded up, plus the header: 7 challenges give 3 grid
            /// rows and 4 rows in all.
            /// </summary>
            public override int ItemCount
            {
                get
                {
                    if (Challenges?.Any() != true)
                        return 1;

                    return ((int)Math.Ceiling((decimal)(Challenges?.Count ?? 0) / (decimal)3.0)) + 1;
                }
            }

            /// <summary>
            /// Each grid row binds its three slots in turn, and each slot is either filled from a
            /// challenge or cleared.
            /// </summary>
            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                // First row is always the Header
                if (position == 0)
                {
                    (holder as ChallengesHeaderViewHolder).Bind(Activity, ChallengeTypeRadioGroupCheckedChanged, false);
                    return;
                }

                // Grid row r (r at least 1) covers indices 3(r - 1) to 3(r - 1) + 2; position 2
                // covers 3, 4 and 5. ElementAtOrDefault returns null past the end, so the last row
                // can have empty slots.
                var firstChallengeCategory = (position - 1) * 3;

                var firstChallenge = Challenges?.ElementAtOrDefault(firstChallengeCategory);
                var secondChallenge = Challenges?.ElementAtOrDefault(firstChallengeCategory + 1);
                var thirdChallenge = Challenges?.ElementAtOrDefault(firstChallengeCategory + 2);

                var itemViewHolder = holder as WallOfFameViewHolder;

                // A slot is filled only when the challenge has a non-empty Image, while the
                // picture loaded into it is TrophiesImage; otherwise the slot is cleared.
                if (!string.IsNullOrEmpty(firstChallenge?.Image))
                {
                    // The transition name and the id tag let the fragment find the challenge and,
                    // on return, the image the postponed transition waits for.
                    itemViewHolder.LeftImageButton.TransitionName = "ChallengeImageTransition_" + firstChallenge.Id;
                    itemViewHolder.LeftImageButton.Tag = firstChallenge.Id;
                    itemViewHolder.LeftImageButton.Click -= WallOfFameButtonClick;
                    itemViewHolder.LeftImageButton.Click += WallOfFameButtonClick;

                    // Requests a cached 180 by 180 image and passes WallOfFameImageLoaded as the
                    // after-binding callback, which is how WallOfFameImageLoadedEvent learns this
                    // slot's image is in place.
                    itemViewHolder.LeftImageButton.LoadImage(Activity,
                        firstChallenge.TrophiesImage,
                        size: "c_fit",
                        cache: true,
                        reduceSize: true,
                        imageWidth: 180,
                        imageHeight: 180,
                        afterBinding: WallOfFameImageLoaded);

                    // Earned trophies, judged by the same year test as the click handler, get the
                    // enabled tint and, if configured, the completed background. Others get the
                    // disabled tint and, under the same setting, no background.
                    if (firstChallenge.ChallengesTrophies?.Any(x => x.DateCompleted?.Year > 1910) == true)
                    {
                        itemViewHolder.LeftImageButton.SetColorFilter(DroidManager.Configuration.AppConfig.ChallengesPageConfig.WallOfFameImageEnabledTintColor);
                        if (DroidManager.Configuration.AppConfig.ChallengesPageConfig.WallOfFameImageApplyBackground)
                            itemViewHolder.LeftImageButton.SetBackgroundResource(Resource.Drawable.wall_of_fame_completed_icon_background);
                    }
                    else
                    {
                        itemViewHolder.LeftImageButton.SetColorFilter(DroidManager.Configuration.AppConfig.ChallengesPageConfig.WallOfFameImageDisabledTintColor);
                        if (DroidManager.Configuration.AppConfig.ChallengesPageConfig.WallOfFameImageApplyBackground)
                            itemViewHolder.LeftImageButton.Background = null;
                    }
                }
                else
                {
                    ClearWallOfFameButton(itemViewHolder.LeftImageButton);
                }

                // The center slot repeats the left slot's steps for the second challenge of the
                // row.
                if (!string.IsNullOrEmpty(secondChallenge?.Image))
                {
                    itemViewHolder.CenterImageButton.TransitionName = "ChallengeImageTransition_" + secondChallenge.Id;
                    itemViewHolder.CenterImageButton.Tag = secondChallenge.Id;
                    itemViewHolder.CenterImageButton.Click -= WallOfFameButtonClick;
                    itemViewHolder.CenterImageButton.Click += WallOfFameButtonClick;

                    itemViewHolder.CenterImageButton.LoadImage(Activity,
                        secondChallenge.TrophiesImage,
                        size: "c_fit",
                        cache: true,
                        reduceSize: true,
                        imageWidth: 180,
                        imageHeight: 180,
                        afterBinding: WallOfFameImageLoaded);

                    if (secondChallenge.ChallengesTrophies?.Any(x => x.DateCompleted?.Year > 1910) == true)
                    {
                        itemViewHolder.CenterImageButton.SetColorFilter(DroidManager.Configuration.AppConfig.ChallengesPageConfig.WallOfFameImageEnabledTintColor);
                        if (DroidManager.Configuration.AppConfig.ChallengesPageConfig.WallOfFameImageApplyBackground)
                            itemViewHolder.CenterImageButton.SetBackgroundResource(Resource.Drawable.wall_of_fame_completed_icon_background);
                    }
                    else
                    {
                        itemViewHolder.CenterImageButton.SetColorFilter(DroidManager.Configuration.AppConfig.ChallengesPageConfig.WallOfFameImageDisabledTintColor);
                        if (DroidManager.Configuration.AppConfig.ChallengesPageConfig.WallOfFameImageApplyBackground)
                            itemViewHolder.CenterImageButton.Background = null;
                    }
                }
                else
                {
                    ClearWallOfFameButton(itemViewHolder.CenterImageButton);
                }

                // The right slot repeats the same steps for the third challenge of the row.
                if (!string.IsNullOrEmpty(thirdChallenge?.Image))
                {
                    itemViewHolder.RightImageButton.TransitionName = "ChallengeImageTransition_" + thirdChallenge.Id;
                    itemViewHolder.RightImageButton.Tag = thirdChallenge.Id;
                    itemViewHolder.RightImageButton.Click -= WallOfFameButtonClick;
                    itemViewHolder.RightImageButton.Click += WallOfFameButtonClick;

                    itemViewHolder.RightImageButton.LoadImage(Activity,
                        thirdChallenge.TrophiesImage,
                        size: "c_fit",
                        cache: true,
                        reduceSize: true,
                        imageWidth: 180,
                        imageHeight: 180,
                        afterBinding: WallOfFameImageLoaded);

                    if (thirdChallenge.ChallengesTrophies?.Any(x => x.DateCompleted?.Year > 1910) == true)
                    {
                        itemViewHolder.RightImageButton.SetColorFilter(DroidManager.Configuration.AppConfig.ChallengesPageConfig.WallOfFameImageEnabledTintColor);
                        if (DroidManager.Configuration.AppConfig.ChallengesPageConfig.WallOfFameImageApplyBackground)
                            itemViewHolder.RightImageButton.SetBackgroundResource(Resource.Drawable.wall_of_fame_completed_icon_background);
                    }
                    else
                    {
                        itemViewHolder.RightImageButton.SetColorFilter(DroidManager.Configuration.AppConfig.ChallengesPageConfig.WallOfFameImageDisabledTintColor);
                        if (DroidManager.Configuration.AppConfig.ChallengesPageConfig.WallOfFameImageApplyBackground)
                            itemViewHolder.RightImageButton.Background = null;
                    }
                }
                else
                {
                    ClearWallOfFameButton(itemViewHolder.RightImageButton);
                }
            }

            /// <summary>
            /// Empties a slot: no image, no id and no click handler, so a tap on it does nothing.
            /// Its TransitionName, tint and background are left as they were.
            /// </summary>
            private void ClearWallOfFameButton(ImageButton button)
            {
                button.SetImageDrawable(null);
                button.Tag = null;
                button.Click -= WallOfFameButtonClick;
            }

            /// <summary>
            /// Position 0 is the header, and every other position is a row of trophies.
            /// </summary>
            public override int GetItemViewType(int position)
            {
                if (position == 0)
                    return (int)ViewType.Header;

                return (int)ViewType.Item;
            }
            /// <summary>
            /// Uses the same header layout as the card list; any other view type inflates the
            /// three-slot trophy row.
            /// </summary>
            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                var viewHolder = (ViewType)viewType;
                if (viewHolder == ViewType.Header)
                {
                    var header = LayoutInflater.From(parent.Context)
                       .Inflate(Resource.Layout.ChallengesHeaderTemplate, parent, false);
                    return new ChallengesHeaderViewHolder(header);
                }

                var item = LayoutInflater.From(parent.Context)
                    .Inflate(Resource.Layout.WallOfFameItemTemplate, parent, false);
                return new WallOfFameViewHolder(item);
            }
        }

        /// <summary>
        /// Holds the three trophy slots of one grid row; left, center and right take the first,
        /// second and third challenge of that row.
        /// </summary>
        private class WallOfFameViewHolder : RecyclerView.ViewHolder
        {
            public ImageButton LeftImageButton { get; set; }
            public ImageButton CenterImageButton { get; set; }
            public ImageButton RightImageButton { get; set; }

            public WallOfFameViewHolder(View itemView) : base(itemView)
            {
                LeftImageButton = itemView.FindViewById<ImageButton>(Resource.Id.wall_of_fame_item_left);
                CenterImageButton = itemView.FindViewById<ImageButton>(Resource.Id.wall_of_fame_item_center);
                RightImageButton = itemView.FindViewById<ImageButton>(Resource.Id.wall_of_fame_item_right);
            }
        }

        #endregion
    }
}
