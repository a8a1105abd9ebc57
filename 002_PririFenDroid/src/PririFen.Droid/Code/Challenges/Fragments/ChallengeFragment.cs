/*
 * Shows the detail screen for one loyalty challenge and fills it from the LoyaltyChallenge passed
 * to the constructor. OnCreateView inflates the layout, then OnViewCreated sets the header, wires
 * the button handlers and calls ApplyChallengeInfor, which picks the visible widgets and texts by
 * challenge type. It then adds target rows, applies the completed styling and turns "##...##" tags
 * in the description into clickable links. Target rows come from BuildCheckBoxTargets or
 * BuildViewTargets, and progress texts are coloured by GetProgressString. Link taps and button
 * clicks end in RequestNavigationTo, RequestReturnNavigation or a share chooser.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Util;
using Android.Views;
using Android.Widget;
using FFImageLoading.Work;
using PririFen.Droid.Code.Settings.Fragments;
using RestaurantApp;
using System;
using System.Collections.Generic;
using System.Linq;
using Unified.Droid.Extensions;
using Unified.Droid.Utils;

namespace PririFen.Droid.Code.Challenges.Fragments
{
    public class ChallengeFragment : Fragment
    {
        /// <summary>
        /// Each of these accessors runs FindViewById on the fragment's root View on every access,
        /// so none can be used before OnCreateView has returned a view, and each use repeats the
        /// lookup.
        /// </summary>
        private RelativeLayout HeaderAltLayout { get => View.FindViewById<RelativeLayout>(Resource.Id.challenge_header_alt_layout); }
        private ImageButton HeaderAltBackButton { get => View.FindViewById<ImageButton>(Resource.Id.challenge_header_alt_back); }
        private ImageView HeaderAltImageView { get => View.FindViewById<ImageView>(Resource.Id.challenge_header_alt_image); }
        private TextView HeaderAltTitleTextView { get => View.FindViewById<TextView>(Resource.Id.challenge_header_alt_title); }
        private RelativeLayout ImageLayout { get => View.FindViewById<RelativeLayout>(Resource.Id.challenge_image_layout); }
        private ImageView ChallengeImageView { get => View.FindViewById<ImageView>(Resource.Id.challenge_image); }
        private Button InviteButton { get => View.FindViewById<Button>(Resource.Id.challenge_invite); }
        private LinearLayout InfoLayout { get => View.FindViewById<LinearLayout>(Resource.Id.challenge_info_layout); }
        private RelativeLayout ProgressLinearLayout { get => View.FindViewById<RelativeLayout>(Resource.Id.challenge_item_progress_layout); }
        private ProgressBar ProgressBarView { get => View.FindViewById<ProgressBar>(Resource.Id.challenge_item_progressbar); }
        private TextView ProgressTextLabelView { get => View.FindViewById<TextView>(Resource.Id.challenge_progress_text); }
        private TextView ProgressTextView { get => View.FindViewById<TextView>(Resource.Id.challenge_progress_value); }
        private LinearLayout TargetsLinearLayout { get => View.FindViewById<LinearLayout>(Resource.Id.challenge_item_targetlist_layout); }
        private LinearLayout TargetsInviteLinearLayout { get => View.FindViewById<LinearLayout>(Resource.Id.challenge_item_targetlist_invite_layout); }
        private LinearLayout PositionLinearLayout { get => View.FindViewById<LinearLayout>(Resource.Id.challenge_item_position_layout); }
        private View TopDivider { get => View.FindViewById<View>(Resource.Id.challenge_top_divider); }
        private TextView PositionTextView { get => View.FindViewById<TextView>(Resource.Id.challenge_position); }
        private View MiddleDivider { get => View.FindViewById<View>(Resource.Id.challenge_middle_divider); }
        private TextView ChallengeOfferTextView { get => View.FindViewById<TextView>(Resource.Id.challenge_offer_text); }
        private TextView ChallengeOfferView { get => View.FindViewById<TextView>(Resource.Id.challenge_offer); }
        private View BottomDivider { get => View.FindViewById<View>(Resource.Id.challenge_bottom_divider); }
        private TextView DescriptionTextView { get => View.FindViewById<TextView>(Resource.Id.challenge_description); }
        private Button TermsButton { get => View.FindViewById<Button>(Resource.Id.challenge_terms); }
        private LinearLayout ConsumptionLinearLayout { get => View.FindViewById<LinearLayout>(Resource.Id.challenge_item_consumption_layout); }
        private View ConsumptionDivider { get => View.FindViewById<View>(Resource.Id.challenge_consumption_divider); }
        private TextView ConsumptionTextView { get => View.FindViewById<TextView>(Resource.Id.challenge_consumption_text); }
        private TextView ConsumptionTextValue { get => View.FindViewById<TextView>(Resource.Id.challenge_consumption); }


        /// <summary>
        /// Set only by the constructor; every method here reads it and none replaces it.
        /// </summary>
        private LoyaltyChallenge Challenge { get; set; }


        public ChallengeFragment(LoyaltyChallenge challenge)
        {
            Challenge = challenge;
        }


        /// <summary>
        /// Runs once the view exists, from OnViewCreated. The switch sets only the widgets its case
        /// cares about, so anything a case leaves untouched keeps its layout default. The code
        /// after the switch adds target rows, then tints, completed styling and description links,
        /// in that order.
        /// </summary>
        private void ApplyChallengeInfor()
        {
            DescriptionTextView.Text = Challenge.Description;
            // Hidden by default so that only the FidelityMonthlyConsumption case, which sets it
            // visible again, shows the consumption row.
            ConsumptionLinearLayout.Visibility = ViewStates.Gone;

            // ChallengeType is an int; any value that matches no named case goes to the default
            // branch.
            switch ((LoyaltyChallenge.ChallengeTypes)Challenge.ChallengeType)
            {
                case LoyaltyChallenge.ChallengeTypes.MonthlyFidelityWithPosition:
                    InviteButton.Visibility = ViewStates.Gone;
                    // Progress here is days elapsed in the current month. On day 10 of a 31-day
                    // month at 14:00, monthEnd is the 1st of next month, the gap is 21.4 days and
                    // truncates to 21, maxDay is 31, so progress is 31 - 21 = 10.
                    var calendar = DateTime.Now;
                    var monthEnd = new DateTime(calendar.Year, calendar.Month, 1).AddMonths(1);
                    var daysMiss = (int)(monthEnd - calendar).TotalDays;
                    var maxDay = monthEnd.AddDays(-1).Day;

                    ProgressBarView.Visibility = ViewStates.Visible;
                    ProgressBarView.Max = maxDay;
                    ProgressBarView.Progress = maxDay - daysMiss;

                    ProgressTextLabelView.Text = Activity.GetString(Resource.String.challenges_miss);
                    // With highlighting on, the text is coloured up to the first space by
                    // GetProgressString, so the formatted string must contain a space.
                    if (DroidManager.Configuration.AppConfig.ChallengePageConfig.ApplyValueTextHighlight)
                        ProgressTextView.SetText(GetProgressString(string.Format(Activity.GetString(Resource.String.challenges_miss_days), daysMiss), " ", false), TextView.BufferType.Spannable);
                    else
                        ProgressTextView.Text = string.Format(Activity.GetString(Resource.String.challenges_miss_days), daysMiss);

                    PositionLinearLayout.Visibility = ViewStates.Visible;
                    ProgressLinearLayout.Visibility = ViewStates.Visible;
                    // Counts below 999 are shown as the number itself; 999 or more is shown as
                    // "+999", so 1200 reads "+999".
                    if (DroidManager.Configuration.AppConfig.ChallengePageConfig.ApplyValueTextHighlight)
                        PositionTextView.SetText(GetProgressString(string.Format(Activity.GetString(Resource.String.challenges_position), Challenge.TargetCount < 999 ? Challenge.TargetCount.ToString() : "+999"), " ", false), TextView.BufferType.Spannable);
                    else
                        PositionTextView.Text = string.Format(Activity.GetString(Resource.String.challenges_position), Challenge.TargetCount < 999 ? Challenge.TargetCount.ToString() : "+999");

                    ChallengeOfferView.Text = string.Format(Activity.GetString(Resource.String.challenges_delta_offer), Challenge.PrizePoints);
                    break;

                case LoyaltyChallenge.ChallengeTypes.FidelityFriendsCount:
                    InviteButton.Visibility = ViewStates.Gone;
                    ProgressBarView.Visibility = ViewStates.Gone;
                    PositionLinearLayout.Visibility = ViewStates.Gone;
                    ProgressLinearLayout.Visibility = ViewStates.Gone;
                    ChallengeOfferView.Text = string.Format(Activity.GetString(Resource.String.challenges_delta_offer_friends), Challenge.PrizePoints);
                    break;

                case LoyaltyChallenge.ChallengeTypes.FidelityMonthlyRanking:
                    InviteButton.Visibility = ViewStates.Gone;
                    ProgressBarView.Visibility = ViewStates.Visible;
                    // Progress is the challenge's own TargetProgress against TargetCount; the cast
                    // truncates any fraction.
                    ProgressBarView.Max = Challenge.TargetCount;
                    ProgressBarView.Progress = (int)Challenge.TargetProgress;
                    ProgressTextLabelView.Text = Activity.GetString(Resource.String.progress);
                    PositionLinearLayout.Visibility = ViewStates.Gone;
                    ProgressLinearLayout.Visibility = ViewStates.Visible;
                    ChallengeOfferView.Text = string.Format(Activity.GetString(Resource.String.challenges_delta_offer), Challenge.PrizePoints);

                    if (DroidManager.Configuration.AppConfig.ChallengePageConfig.ApplyValueTextHighlight)
                        ProgressTextView.SetText(GetProgressString($"{Challenge.TargetProgress}/{Challenge.TargetCount}", "/", true, Challenge.IsCompleted), TextView.BufferType.Spannable);
                    else
                        ProgressTextView.Text = $"{Challenge.TargetProgress}/{Challenge.TargetCount}";
                    break;

                case LoyaltyChallenge.ChallengeTypes.FidelityMonthlyRankingWithPosition:
                    InviteButton.Visibility = ViewStates.Gone;
                    ProgressBarView.Max = Challenge.TargetCount;
                    ProgressBarView.Progress = (int)Challenge.TargetProgress;
                    ProgressBarView.Visibility = ViewStates.Visible;

                    // The label carries the challenge's RankKevel through the challenges_rank
                    // format string.
                    ProgressTextLabelView.Text = string.Format(Activity.GetString(Resource.String.challenges_rank), Challenge.RankKevel);
                    PositionLinearLayout.Visibility = ViewStates.Gone;
                    ProgressLinearLayout.Visibility = ViewStates.Visible;

                    if (DroidManager.Configuration.AppConfig.ChallengePageConfig.ApplyValueTextHighlight)
                        ProgressTextView.SetText(GetProgressString(string.Format(Activity.GetString(Resource.String.challenges_delta_rank), Challenge.TargetProgress, Challenge.TargetCount), "/", true), TextView.BufferType.Spannable);
                    else
                        ProgressTextView.Text = string.Format(Activity.GetString(Resource.String.challenges_delta_rank), Challenge.TargetProgress, Challenge.TargetCount);

                    ChallengeOfferView.Text = string.Format(Activity.GetString(Resource.String.challenges_delta_offer), Challenge.PrizePoints);
                    break;

                case LoyaltyChallenge.ChallengeTypes.FidelityMonthlyConsumption:
                    InviteButton.Visibility = ViewStates.Gone;
                    // Each progress widget is shown only when the challenge has at least one
                    // target; a null or empty target list hides all of them along with
                    // MiddleDivider.
                    ProgressLinearLayout.Visibility = Challenge.ChallengesTargets?.Any() == true ? ViewStates.Visible : ViewStates.Gone;
                    ProgressBarView.Visibility = Challenge.ChallengesTargets?.Any() == true ? ViewStates.Visible : ViewStates.Gone;
                    ProgressTextLabelView.Visibility = Challenge.ChallengesTargets?.Any() == true ? ViewStates.Visible : ViewStates.Gone;
                    ProgressTextView.Visibility = Challenge.ChallengesTargets?.Any() == true ? ViewStates.Visible : ViewStates.Gone;
                    MiddleDivider.Visibility = Challenge.ChallengesTargets?.Any() == true ? ViewStates.Visible : ViewStates.Gone;
                    PositionLinearLayout.Visibility = ViewStates.Gone;
                    ConsumptionLinearLayout.Visibility = ViewStates.Visible;

                    // When BottomDivider is already visible, ConsumptionDivider is hidden so that
                    // only one of the two shows.
                    if (BottomDivider.Visibility == ViewStates.Visible)
                        ConsumptionDivider.Visibility = ViewStates.Gone;

                    if (Challenge.ChallengesTargets?.Any() == true)
                    {
                        ProgressBarView.Max = Challenge.TargetCount;
                        ProgressBarView.Progress = (int)Challenge.TargetProgress;
                        ProgressTextLabelView.Text = Activity.GetString(Resource.String.progress);

                        if (DroidManager.Configuration.AppConfig.ChallengePageConfig.ApplyValueTextHighlight)
                            ProgressTextView.SetText(GetProgressString($"{Challenge.TargetProgress}/{Challenge.TargetCount}", "/", true, Challenge.IsCompleted), TextView.BufferType.Spannable);
                        else
                            ProgressTextView.Text = $"{Challenge.TargetProgress}/{Challenge.TargetCount}";
                    }

                    ConsumptionTextView.Text = Activity.GetString(Resource.String.challenges_consumption);
                    // The date comes from the first trophy as dd-MM-yyyy; "--" is shown if the
                    // challenge is not completed or has no trophy. A trophy with no DateCompleted
                    // gives the default DateTime, shown as 01-01-0001.
                    ConsumptionTextValue.Text = Challenge.IsCompleted ? (Challenge.ChallengesTrophies.FirstOrDefault()?.DateCompleted.GetValueOrDefault().ToString("dd-MM-yyyy") ?? "--") : "--";
                    // For this type the offer line shows the short description instead of prize
                    // points.
                    ChallengeOfferView.Text = Challenge.ShortDescription ?? "";
                    break;

                default:
                    InviteButton.Visibility = ViewStates.Gone;
                    ProgressBarView.Visibility = ViewStates.Visible;
                    ProgressBarView.Max = Challenge.TargetCount;
                    ProgressBarView.Progress = (int)Challenge.TargetProgress;
                    ProgressTextLabelView.Text = Activity.GetString(Resource.String.progress);
                    PositionLinearLayout.Visibility = ViewStates.Gone;
                    ProgressLinearLayout.Visibility = ViewStates.Visible;
                    ChallengeOfferView.Text = string.Format(Activity.GetString(Resource.String.challenges_delta_offer), Challenge.PrizePoints);

                    if (DroidManager.Configuration.AppConfig.ChallengePageConfig.ApplyValueTextHighlight)
                        ProgressTextView.SetText(GetProgressString($"{Challenge.TargetProgress}/{Challenge.TargetCount}", "/", true, Challenge.IsCompleted), TextView.BufferType.Spannable);
                    else
                        ProgressTextView.Text = $"{Challenge.TargetProgress}/{Challenge.TargetCount}";
                    break;
            }

            // A non-null target list gives progress-bar rows for FidelityFriendsCount and
            // read-only checkboxes for every other type. With no target list, FidelityFriendsCount
            // still gets rows if completed targets exist.
            if (Challenge.ChallengesTargets != null)
            {
                if ((LoyaltyChallenge.ChallengeTypes)Challenge.ChallengeType == LoyaltyChallenge.ChallengeTypes.FidelityFriendsCount)
                    BuildViewTargets();
                else
                {
                    TargetsLinearLayout.Visibility = ViewStates.Visible;
                    BuildCheckBoxTargets();
                }
            }
            else if ((LoyaltyChallenge.ChallengeTypes)Challenge.ChallengeType == LoyaltyChallenge.ChallengeTypes.FidelityFriendsCount && Challenge.ChallengesTargetsCompleted != null)
                BuildViewTargets();

            // Default tints are set first so that the completed block below can overwrite them.
            ProgressBarView.ProgressTintList = ColorStateList.ValueOf(DroidManager.Configuration.AppConfig.ProgressColor);

            TopDivider.BackgroundTintList = ColorStateList.ValueOf(DroidManager.Configuration.AppConfig.DividerConfig.Type3_Color);
            MiddleDivider.BackgroundTintList = ColorStateList.ValueOf(DroidManager.Configuration.AppConfig.DividerConfig.Type3_Color);
            BottomDivider.BackgroundTintList = ColorStateList.ValueOf(DroidManager.Configuration.AppConfig.DividerConfig.Type3_Color);
            ConsumptionDivider.BackgroundTintList = ColorStateList.ValueOf(DroidManager.Configuration.AppConfig.DividerConfig.Type3_Color);

            // Completed challenges get restyled: a rounded grey image background, optional card
            // background and padding, completed colours and struck-through offer text. Each config
            // value that is null leaves the matching default from above in place.
            if (Challenge.IsCompleted)
            {
                int padding = 0;
                // A configured padding of zero or less leaves padding at 0.
                if (DroidManager.Configuration.AppConfig.ChallengePageConfig.InfoLayoutPadding > 0)
                    padding = Convert.ToInt32(ScreenUtils.GetPixels(DroidManager.Configuration.AppConfig.ChallengePageConfig.InfoLayoutPadding));

                ImageLayout.SetBackgroundResource(Resource.Drawable.rectangle_rounded_light_gray);
                // The horizontal padding of ImageLayout is set to 0 whatever the layout defined.
                ImageLayout.SetPadding(0, padding, 0, padding);

                if (DroidManager.Configuration.AppConfig.ChallengePageConfig.ChallengeCompletedInfoLayoutBackgroundDrawable != null)
                {
                    InfoLayout.Background = DroidManager.Configuration.AppConfig.ChallengePageConfig.ChallengeCompletedInfoLayoutBackgroundDrawable;
                    InfoLayout.SetPadding(padding, padding, padding, padding);
                }

                if (DroidManager.Configuration.AppConfig.ChallengePageConfig.CompletedProgressColor != null)
                    ProgressBarView.ProgressTintList = ColorStateList.ValueOf(DroidManager.Configuration.AppConfig.ChallengePageConfig.CompletedProgressColor.Value);

                if (DroidManager.Configuration.AppConfig.ChallengePageConfig.CompletedColor != null)
                {
                    TopDivider.BackgroundTintList = ColorStateList.ValueOf(DroidManager.Configuration.AppConfig.ChallengePageConfig.CompletedColor.Value);
                    MiddleDivider.BackgroundTintList = ColorStateList.ValueOf(DroidManager.Configuration.AppConfig.ChallengePageConfig.CompletedColor.Value);
                    BottomDivider.BackgroundTintList = ColorStateList.ValueOf(DroidManager.Configuration.AppConfig.ChallengePageConfig.CompletedColor.Value);
                    ConsumptionDivider.BackgroundTintList = ColorStateList.ValueOf(DroidManager.Configuration.AppConfig.ChallengePageConfig.CompletedColor.Value);
                    ChallengeOfferView.SetTextColor(DroidManager.Configuration.AppConfig.ChallengePageConfig.CompletedColor.Value);
                    ChallengeOfferView.SetTextColor(DroidManager.Configuration.AppConfig.ChallengePageConfig.CompletedColor.Value);
                    DescriptionTextView.SetTextColor(DroidManager.Configuration.AppConfig.ChallengePageConfig.CompletedColor.Value);
                    TermsButton.SetBackgroundColor(Utils.LightGrayColor);
                    TermsButton.SetTextColor(DroidManager.Configuration.AppConfig.ChallengePageConfig.CompletedColor.Value);
                }

                // The offer label is struck through only when the config flag is set; the offer
                // value just below is struck through on every completed challenge.
                if (DroidManager.Configuration.AppConfig.ChallengePageConfig.StrikethroughOfferLabelTextOnCompleted)
                    Utils.SetStrikethrough(ChallengeOfferTextView, true);

                Utils.SetStrikethrough(ChallengeOfferView, true);
            }

            // Runs last so it works on the final description text. CleanTags strips each
            // "##page=...;caption=...##" tag down to its caption and returns where each caption
            // starts.
            if (DescriptionTextView.Text.Contains("##"))
            {
                var links = CleanTags(DescriptionTextView.Text, out var cleanText);
                DescriptionTextView.Text = cleanText;

                var spannable = new SpannableString(DescriptionTextView.Text);

                foreach (var item in links)
                {
                    // Each caption gets three spans over [StartIndex, StartIndex +
                    // Caption.Length): colour, underline and a clickable span that reports its
                    // page name.
                    spannable.SetSpan(new ForegroundColorSpan(DroidManager.Configuration.AppConfig.Color_1), item.StartIndex, item.StartIndex + item.Caption.Length, SpanTypes.ExclusiveExclusive);
                    spannable.SetSpan(new UnderlineSpan(), item.StartIndex, item.StartIndex + item.Caption.Length, SpanTypes.ExclusiveExclusive);
                    var cspan = new ChallengeClickableSpan(item.Page);
                    cspan.LinkClicked += ChallengeLinkClickedEvent;
                    spannable.SetSpan(cspan, item.StartIndex, item.StartIndex + item.Caption.Length, SpanTypes.ExclusiveExclusive);
                }

                DescriptionTextView.SetText(spannable, TextView.BufferType.Spannable);
                // LinkMovementMethod is needed for taps on the text to reach the ClickableSpan
                // objects.
                DescriptionTextView.MovementMethod = LinkMovementMethod.Instance;
            }
        }

        /// <summary>
        /// Adds one disabled checkbox per target to TargetsLinearLayout, in list order; only the
        /// first gets no top margin.
        /// </summary>
        private void BuildCheckBoxTargets()
        {
            for (var i = 0; i < Challenge.ChallengesTargets.Count(); i++)
            {
                var target = Challenge.ChallengesTargets.ElementAt(i);
                TargetsLinearLayout.AddView(BuildTargetCheckBox(target, i == 0));
            }
        }

        /// <summary>
        /// Adds one inflated progress row per completed-target entry to TargetsInviteLinearLayout;
        /// a null list adds nothing.
        /// </summary>
        private void BuildViewTargets()
        {
            if (Challenge.ChallengesTargetsCompleted == null)
                return;

            for (var i = 0; i < Challenge.ChallengesTargetsCompleted.Count(); i++)
            {
                var targetCompleted = Challenge.ChallengesTargetsCompleted.ElementAt(i);
                TargetsInviteLinearLayout.AddView(BuildTargetView(targetCompleted, i == 0));
            }
        }

        /// <summary>
        /// Builds the share link: the card code without its first four characters, then the year,
        /// two-digit month and two-digit day, Base64-encoded from UTF-8 and placed into
        /// InviteTokenURL's {0}. A card code of "00001234" yields "1234" plus the date digits
        /// before encoding.
        /// </summary>
        private string GetInviteToken()
        {
            try
            {
                // If the loyalty manager, client or card code is null, card is null and adds
                // nothing to the token. A code shorter than four characters throws, which the
                // catch turns into null.
                string card = DroidManager.Instance.LoyaltyManager?.Client?.CodCartao?.Substring(4);

                var calendar = DateTime.Now;

                string tokenString = $"{card}{calendar.Year}{calendar.Month:D2}{calendar.Day:D2}";
                tokenString = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(tokenString));
                return string.Format(DroidManager.Configuration.AppConfig.ChallengePageConfig.InviteTokenURL, tokenString);
            }
            catch (Exception)
            {
                // Any failure, including a null or bad InviteTokenURL format, returns null, and
                // the invite handler then does nothing.
                return null;
            }
        }

        /// <summary>
        /// A target is checked when the whole challenge is completed or when its Code appears in
        /// ChallengesTargetsCompleted. The box is disabled, so it only displays state and the user
        /// cannot toggle it.
        /// </summary>
        private CheckBox BuildTargetCheckBox(LoyaltyChallengesTargets target, bool isFirstItem = false)
        {
            var isChecked = Challenge.IsCompleted ? true : (Challenge.ChallengesTargetsCompleted?.Any(q => q.Code == target.Code) == true);

            var checkBox = new CheckBox(Context)
            {
                Checked = isChecked,
                Text = target.FriendlyName,
                Enabled = false,
                Gravity = GravityFlags.Top,
                Typeface = DroidManager.Configuration.AppConfig.ChallengePageConfig.TargetCheckboxTypeface
            };

            // Checked and unchecked boxes use separate configured text colours; strikethrough
            // applies only to checked boxes and only when configured.
            if (checkBox.Checked)
            {
                checkBox.SetTextColor(DroidManager.Configuration.AppConfig.ChallengePageConfig.TargetCheckboxCheckedTextColor);
                if (DroidManager.Configuration.AppConfig.ChallengePageConfig.TargetCheckboxCheckedStrikethrough)
                    Utils.SetStrikethrough(checkBox, true);
            }
            else
                checkBox.SetTextColor(DroidManager.Configuration.AppConfig.ChallengePageConfig.TargetCheckboxTextColor);

            checkBox.SetButtonDrawable(Resource.Drawable.checkbox_challenge_selector);
            checkBox.SetTextSize(ComplexUnitType.Px, Resources.GetDimension(Resource.Dimension.normal_text_size));
            checkBox.SetPadding((int)ScreenUtils.GetPixels(10), 0, 0, 0);

            var layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            // Items after the first get a top margin of ScreenUtils.GetPixels(12) so rows are
            // spaced apart but the list starts flush.
            if (isFirstItem == false)
                layoutParams.TopMargin = (int)ScreenUtils.GetPixels(12);

            checkBox.LayoutParameters = layoutParams;
            return checkBox;
        }

        /// <summary>
        /// Builds one row from ChallengeTargetItemTemplate for a completed-target entry. A row
        /// counts as done when the challenge is completed or the entry's Qtd has reached
        /// TargetCount, and done rows take the completed styling.
        /// </summary>
        private View BuildTargetView(LoyaltyChallengesTargetCompleted target, bool isFirstItem = false)
        {
            var isDone = Challenge.IsCompleted || target.Qtd >= Challenge.TargetCount;

            // Inflated with no parent, so the row has no layout parameters of its own until the
            // code below sets them for non-first items.
            var view = LayoutInflater.Inflate(Resource.Layout.ChallengeTargetItemTemplate, null, false);

            var main = view.FindViewById<LinearLayout>(Resource.Id.challenge_target_item_layout);
            var name = view.FindViewById<TextView>(Resource.Id.challenge_target_item_name);
            var progressBar = view.FindViewById<ProgressBar>(Resource.Id.challenge_target_item_progressbar);
            var progressText = view.FindViewById<TextView>(Resource.Id.challenge_target_item_progress_text);
            var progressValue = view.FindViewById<TextView>(Resource.Id.challenge_target_item_progress_value);
            var offerText = view.FindViewById<TextView>(Resource.Id.challenge_target_item_offer_text);
            var offerValue = view.FindViewById<TextView>(Resource.Id.challenge_target_item_offer);
            var divider = view.FindViewById<View>(Resource.Id.challenge_target_item_divider);

            name.Text = target.FriendlyName;
            progressBar.Max = Challenge.TargetCount;
            // Qtd is clamped to TargetCount for both bar and text: Qtd 7 with TargetCount 5 shows
            // a full bar and "5/5".
            progressBar.Progress = Math.Min(target.Qtd, Challenge.TargetCount);

            if (DroidManager.Configuration.AppConfig.ChallengePageConfig.ApplyValueTextHighlight)
                progressValue.SetText(GetProgressString($"{Math.Min(target.Qtd, Challenge.TargetCount)}/{Challenge.TargetCount}", "/", !isDone, isDone), TextView.BufferType.Spannable);
            else
                progressValue.Text = $"{Math.Min(target.Qtd, Challenge.TargetCount)}/{Challenge.TargetCount}";

            offerValue.Text = string.Format(GetString(Resource.String.challenges_delta_offer), Challenge.PrizePoints);

            if (isDone)
            {
                main.Background = DroidManager.Configuration.AppConfig.ChallengePageConfig.CardTargetCompletedBackgroundDrawable;
                // Done rows get the completed card background with ScreenUtils.GetPixels(25)
                // padding on every side.
                var padding = (int)ScreenUtils.GetPixels(25);
                main.SetPadding(padding, padding, padding, padding);

                if (DroidManager.Configuration.AppConfig.ChallengePageConfig.CompletedProgressColor != null)
                    progressBar.ProgressTintList = ColorStateList.ValueOf(DroidManager.Configuration.AppConfig.ChallengePageConfig.CompletedProgressColor.Value);

                progressText.SetTextColor(DroidManager.Configuration.AppConfig.Color_1);

                if (DroidManager.Configuration.AppConfig.ChallengePageConfig.CompletedColor != null)
                {
                    name.SetTextColor(DroidManager.Configuration.AppConfig.ChallengePageConfig.CompletedColor.Value);
                    divider.BackgroundTintList = ColorStateList.ValueOf(DroidManager.Configuration.AppConfig.ChallengePageConfig.CompletedColor.Value);
                    offerValue.SetTextColor(DroidManager.Configuration.AppConfig.ChallengePageConfig.CompletedColor.Value);
                    offerText.SetTextColor(DroidManager.Configuration.AppConfig.ChallengePageConfig.CompletedColor.Value);
                }

                if (DroidManager.Configuration.AppConfig.ChallengePageConfig.StrikethroughOfferLabelTextOnCompleted)
                    Utils.SetStrikethrough(offerText, true);

                // The offer value of a done row is struck through every time, and its label only
                // under the config flag, as in ApplyChallengeInfor.
                Utils.SetStrikethrough(offerValue, true);
            }

            // Only non-first rows get explicit parameters, with a top margin of
            // ScreenUtils.GetPixels(25); the first row is left to the parent's defaults.
            if (isFirstItem == false)
            {
                var layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                layoutParams.TopMargin = (int)ScreenUtils.GetPixels(25);

                view.LayoutParameters = layoutParams;
            }

            return view;
        }

        /// <summary>
        /// Colours value in two parts split at the first occurrence of splitValue, so value must
        /// contain it. For "3/10" with "/", index 0 to 1 ("3") gets PurpleColor, and index 1 to the
        /// end ("/10") gets DisableImageGrayColor only when doGrayColor is set. sameColor switches
        /// both parts to Color_1.
        /// </summary>
        private SpannableString GetProgressString(string value, string splitValue, bool doGrayColor, bool sameColor = false)
        {
            var stringSpan = new SpannableString(value);
            var split = value.IndexOf(splitValue);
            stringSpan.SetSpan(new ForegroundColorSpan(sameColor ? DroidManager.Configuration.AppConfig.Color_1 : Utils.PurpleColor), 0, split, SpanTypes.ExclusiveExclusive);
            if (doGrayColor)
                stringSpan.SetSpan(new ForegroundColorSpan(sameColor ? DroidManager.Configuration.AppConfig.Color_1 : Utils.DisableImageGrayColor), split, value.Length, SpanTypes.ExclusiveExclusive);
            return stringSpan;
        }

        /// <summary>
        /// A span for one description link; a tap raises LinkClicked with the page name given at
        /// construction.
        /// </summary>
        private class ChallengeClickableSpan : ClickableSpan
        {
            public event EventHandler<string> LinkClicked;

            private string PageName { get; set; }

            public ChallengeClickableSpan(string pageName)
            {
                PageName = pageName;
            }

            public override void OnClick(View widget)
            {
                LinkClicked?.Invoke(this, PageName);
            }
        }

        /// <summary>
        /// One parsed description link: the page name and the caption, with StartIndex as the
        /// caption's offset in the cleaned text.
        /// </summary>
        private class ChallengeLink
        {
            public int StartIndex { get; set; }
            public string Page { get; set; }
            public string Caption { get; set; }
        }

        /// <summary>
        /// Splits on "##", so tag bodies and the text between tags come out as separate tokens, and
        /// each token is split on ";". Only tokens that have both "page=" and "caption=" become
        /// links. For "See ##page=profile;caption=here## now", the token
        /// "page=profile;caption=here" gives page "profile" and caption "here", StartIndex 4, and
        /// cleanText becomes "See here now".
        /// </summary>
        private List<ChallengeLink> CleanTags(string text, out string cleanText)
        {
            cleanText = text;
            var links = new List<ChallengeLink>();

            var tokens = text.Split("##");
            foreach (var t in tokens)
            {
                var toks = t.Split(";");
                string page = null;
                string caption = null;
                foreach (var tok in toks)
                {
                    // Replace removes every "page=" in the piece, not only a leading one.
                    if (tok.Contains("page="))
                        page = tok.Replace("page=", "");

                    if (tok.Contains("caption="))
                        caption = tok.Replace("caption=", "");
                }

                if (page != null && caption != null)
                {
                    // The index is taken from the partly cleaned text, so earlier tags are already
                    // shortened to their captions. Later tags sit after this one, so the offset
                    // matches the final text.
                    links.Add(new ChallengeLink() { Caption = caption, Page = page, StartIndex = cleanText.IndexOf($"##{t}##") });
                    cleanText = cleanText.Replace($"##{t}##", caption);
                }
            }

            return links;
        }

        private void TermsButtonClickEvent(object sender, EventArgs e)
        {
            RequestNavigationTo(new LegalFragment(LegalFragment.ContentTypes.TermsAndConditions, false));
        }

        /// <summary>
        /// Shares the invite link through the system chooser as plain text; a null or empty link
        /// opens nothing. ApplyChallengeInfor hides InviteButton in every branch of its switch.
        /// </summary>
        private void InviteButtonClickEvent(object sender, EventArgs e)
        {
            var tokenURL = GetInviteToken();
            if (!string.IsNullOrEmpty(tokenURL))
            {
                var sendIntent = new Intent(Intent.ActionSend)
                    .PutExtra(Intent.ExtraText, tokenURL)
                    .SetType("text/plain");
                StartActivity(Intent.CreateChooser(sendIntent, Resources.GetString(Resource.String.challenge_invite)));
            }
        }

        /// <summary>
        /// Only the "profile" page leads anywhere, to PersonalDataProfileFragment; any other page
        /// name returns without navigating.
        /// </summary>
        private void ChallengeLinkClickedEvent(object sender, string e)
        {
            Fragment fragment = null;
            switch (e)
            {
                case "profile":
                    fragment = new PersonalDataProfileFragment();
                    break;
                default:
                    return;
            }

            RequestNavigationTo(fragment);
        }

        private void HeaderAltBackButtonClickedEvent(object sender, EventArgs e)
        {
            RequestReturnNavigation();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // attachToRoot is false because the fragment framework adds the returned view to the
            // container itself.
            return inflater.Inflate(Resource.Layout.ChallengeFragmentLayout, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // The MonthlyFidelityWithPosition type uses a fixed string title; other types use the
            // challenge Title, or empty when it is null.
            var title = Challenge.ChallengeType == (int)LoyaltyChallenge.ChallengeTypes.MonthlyFidelityWithPosition ? Activity.GetString(Resource.String.challenges_challenge_top_name) : Challenge.Title ?? "";

            // The layout decides which header is used: if the alternate header is visible it gets
            // the title, image and back handler, otherwise HookHeaderComponent takes the title and
            // the image goes to ChallengeImageView.
            if (HeaderAltLayout.Visibility == ViewStates.Visible)
            {
                HeaderAltTitleTextView.Text = title;
                HeaderAltImageView.LoadImage(Activity, Challenge.Image, isAnimated: true);
                HeaderAltImageView.SetColorFilter(DroidManager.Configuration.AppConfig.Color_2);
                // Removing before adding keeps exactly one subscription if OnViewCreated runs
                // again on this instance; the same pattern is used for the invite and terms
                // buttons.
                HeaderAltBackButton.Click -= HeaderAltBackButtonClickedEvent;
                HeaderAltBackButton.Click += HeaderAltBackButtonClickedEvent;
            }
            else
            {
                HookHeaderComponent(title, false, false);
                ChallengeImageView.LoadImage(Activity, Challenge.Image, isAnimated: true);
            }

            InviteButton.Click -= InviteButtonClickEvent;
            InviteButton.Click += InviteButtonClickEvent;

            TermsButton.Click -= TermsButtonClickEvent;
            TermsButton.Click += TermsButtonClickEvent;

            // Must come after the header setup because it reads and changes views that exist only
            // once the view has been created.
            ApplyChallengeInfor();
        }
    }
}
