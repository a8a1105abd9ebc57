/*
 * Shows a friend-invite challenge screen as one vertical RecyclerView and lets the user invite
 * friends to it. Loyalty challenges are fetched on a background thread, and the first invite and
 * rank challenges are kept on the fragment together with one ChallengeTargetItem per completed
 * target. ApplyData then builds a new adapter from that data and starts a shared static timer.
 * Each timer tick rotates the featured dish in the top row. The adapter raises button events that
 * the fragment turns into dialogs, scrolling or navigation. A successful invite reloads the data,
 * and OnStop halts the timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using static PririFen.Droid.Code.Activity;
using PririFen.Droid.Code.Challenges.Fragments;
using static PririFen.Droid.Code.Challenges.Fragments.ChallengesFragment;
using RestaurantApp;
using Unified.Droid.Utils;

namespace PririFen.Droid.Code.JalreMex.Fragments
{
    public class FriendlyOfferChallengeFragment : Fragment
    {
        #region Attributes

        /// <summary>
        /// One entry of the rotating dish showcase, pairing a string resource for the title with a
        /// drawable resource for the image.
        /// </summary>
        private class DishData
        {
            public int TitleResourceID { get; set; }
            public int ImageResourceID { get; set; }
        }

        #endregion

        #region Attributes

        /// <summary>
        /// Static list of five dishes, in the order the top row cycles through them;
        /// CurrentDishIndex indexes into it.
        /// </summary>
        private static readonly List<DishData> Dishes = new List<DishData>() {
            new DishData()
            {
                TitleResourceID = Resource.String.friendly_offer_dish_carbonara,
                ImageResourceID = Resource.Drawable.friendly_offer_carbonara
            },
            new DishData()
            {
                TitleResourceID = Resource.String.friendly_offer_dish_benedict,
                ImageResourceID = Resource.Drawable.friendly_offer_benedict
            },
            new DishData()
            {
                TitleResourceID = Resource.String.friendly_offer_dish_tuga,
                ImageResourceID = Resource.Drawable.friendly_offer_tuga
            },
            new DishData()
            {
                TitleResourceID = Resource.String.friendly_offer_dish_mediterraneo,
                ImageResourceID = Resource.Drawable.friendly_offer_mediterraneo
            },
            new DishData()
            {
                TitleResourceID = Resource.String.friendly_offer_dish_cheese,
                ImageResourceID = Resource.Drawable.friendly_offer_cheese
            },
        };

        #endregion

        #region UI Attributes

        /// <summary>
        /// Looked up through View on every access, so it is only usable after OnCreateView has
        /// returned a view.
        /// </summary>
        private RecyclerView ItemsRecyclerView => View.FindViewById<RecyclerView>(Resource.Id.friendly_offer_items);

        #endregion

        #region General Attributes

        /// <summary>
        /// Data from the last load is kept on the fragment instance, so OnViewCreated can rebuild
        /// the list without fetching again while all three of these are non-null.
        /// </summary>
        private LoyaltyChallenge InviteChallenge { get; set; }
        private LoyaltyChallenge RankChallenge { get; set; }
        private List<ChallengeTargetItem> TargetItems { get; set; }

        private FriendlyOfferChallengeAdapter ItemsRecyclerViewAdapter { get; set; }
        private LinearLayoutSmoothScroller Scroller { get; set; }
        /// <summary>
        /// Static, so one timer and one dish index are shared by every instance of this fragment;
        /// ApplyData replaces the timer and OnStop stops it.
        /// </summary>
        private static Timer DishTimer { get; set; }
        private static int CurrentDishIndex { get; set; } = 0;
        /// <summary>
        /// Forwards subscriptions straight to DishTimer.Elapsed, so adding or removing a handler
        /// needs DishTimer to be non-null, and the handler goes on whichever Timer DishTimer holds
        /// at that moment.
        /// </summary>
        private static event ElapsedEventHandler DishTimerElapsed
        {
            add
            {
                DishTimer.Elapsed += value;
            }
            remove
            {
                DishTimer.Elapsed -= value;
            }
        }

        /// <summary>
        /// Wraps one completed challenge target with UI state. The row reads IsCollapsed from this
        /// object rather than from the view holder, so a recycled holder shows the right expanded
        /// or collapsed state when it is rebound.
        /// </summary>
        public class ChallengeTargetItem
        {
            public bool IsCollapsed { get; set; }
            public LoyaltyChallengesTargetCompleted ChallengeTarget { get; set; }
            /// <summary>
            /// True only when Qtd is positive and Code is not the string "0". A null
            /// ChallengeTarget makes the lifted comparison false, so such an item is never
            /// completed.
            /// </summary>
            public bool IsCompleted
            {
                get
                {
                    if (ChallengeTarget?.Qtd > 0)
                        return ChallengeTarget?.Code != "0";
                    return false;
                }
            }
        }

        #endregion

        #region RecyclerView Adapter

        /// <summary>
        /// Lays out the screen as Main, then an optional invited section, then Rules. The invited
        /// section is a title row, one row per target and a remaining-invites row when inviting is
        /// possible. Button clicks are re-raised as adapter events for the fragment to handle.
        /// </summary>
        private class FriendlyOfferChallengeAdapter : RecyclerView.Adapter
        {
            #region General Attributes

            public LoyaltyChallenge InviteChallenge { get; set; }
            public LoyaltyChallenge RankChallenge { get; set; }
            public List<ChallengeTargetItem> TargetItems { get; set; }

            /// <summary>
            /// Main and Rules always count 2. If there are targets or an invite is possible, the
            /// title row, each target and an optional remaining-invites row are added. Example: 3
            /// targets, invite_max 5 and invite_allowed true gives 2 + 1 + 3 + 1 = 7 rows.
            /// </summary>
            private int _ItemCount
            {
                get
                {
                    int result = 2;

                    if (TargetCount > 0 || CanInvite)
                    {
                        result++;
                        result += TargetCount;
                        if (CanInvite)
                        {
                            result++;
                        }
                    }
                    return result;
                }
            }

            /// <summary>
            /// Comparing with == true handles both a null InviteChallenge and a null or false
            /// invite_allowed. An invite is also impossible once no invites remain.
            /// </summary>
            public bool CanInvite => InviteChallenge?.invite_allowed == true && RemainingInvites > 0;
            private int TargetCount => TargetItems?.Count ?? 0;
            private int RemainingInvites
            {
                get
                {
                    // invite_max minus the number of targets, clamped at 0. With invite_max 5 and
                    // 7 targets the result is 0, not -2.
                    int result = (InviteChallenge?.invite_max ?? 0) - TargetCount;
                    if (result < 0)
                        result = 0;
                    return result;
                }
            }

            #endregion

            #region Events

            public event EventHandler BackButtonClicked;
            public event EventHandler InviteButtonClicked;
            public event EventHandler InvitedFriendsButtonClicked;
            public event EventHandler RulesButtonClicked;

            #endregion

            #region Initialization

            public FriendlyOfferChallengeAdapter()
            {
                
            }

            #endregion

            #region RecyclerView Layout

            public override int ItemCount => _ItemCount;

            /// <summary>
            /// Fills each row according to the type GetItemViewType assigns to its position. Every
            /// click handler is removed before it is added, so rebinding a recycled holder never
            /// stacks duplicate subscriptions.
            /// </summary>
            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                var holderType = (ViewType)GetItemViewType(position);
                switch (holderType)
                {
                    case ViewType.Main:
                        var mainHolder = (MainViewHolder)holder;
                        // Makes the top row as tall as the full screen, which pushes the invited
                        // and rules rows below it. A null screen height gives 0.
                        mainHolder.ItemView.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ScreenUtils.ScreenFullHeight.GetValueOrDefault());

                        // The invited-friends button is hidden when the list has no invited
                        // section to scroll to, the same condition GetItemViewType uses.
                        if (CanInvite || TargetCount > 0)
                        {
                            mainHolder.InvitedFriendsButton.Visibility = ViewStates.Visible;
                        }
                        else
                        {
                            mainHolder.InvitedFriendsButton.Visibility = ViewStates.Gone;
                        }

                        mainHolder.BackButton.Click -= BackButtonClicked;
                        mainHolder.BackButton.Click += BackButtonClicked;

                        // The handler is detached before the check so that a rebind with no
                        // invites left disables the button and leaves no click handler. This
                        // checks RemainingInvites, not CanInvite. If invite_allowed is false while
                        // invites remain, the button stays enabled and the fragment shows the
                        // not-allowed dialog.
                        mainHolder.InviteButton.Click -= InviteButtonClicked;
                        if (RemainingInvites > 0)
                        {
                            mainHolder.InviteButton.Click += InviteButtonClicked;
                            mainHolder.InviteButton.Enabled = true;
                        }
                        else
                        {
                            mainHolder.InviteButton.Enabled = false;
                        }

                        mainHolder.InvitedFriendsButton.Click -= InvitedFriendsButtonClicked;
                        mainHolder.InvitedFriendsButton.Click += InvitedFriendsButtonClicked;

                        mainHolder.RulesButton.Click -= RulesButtonClicked;
                        mainHolder.RulesButton.Click += RulesButtonClicked;

                        // Hooks the holder into the static dish timer. This needs ApplyData to
                        // have created DishTimer before the list binds this row.
                        DishTimerElapsed -= mainHolder.DishTimerElapsedEvent;
                        DishTimerElapsed += mainHolder.DishTimerElapsedEvent;
                        break;
                    case ViewType.InvitedTitle:
                        break;
                    case ViewType.Target:
                        var itemHolder = (TargetViewHolder)holder;
                        // Targets start at position 2, after Main and the invited title. This
                        // matches offset_position in GetItemViewType, so position 2 maps to
                        // TargetItems[0].
                        itemHolder.TargetItem = TargetItems[position - 2];

                        itemHolder.NameTextView.Text = itemHolder.TargetItem.ChallengeTarget.FriendlyName;
                        itemHolder.PhoneTextView.Text = itemHolder.TargetItem.ChallengeTarget.Description.GroupPhoneNumber();

                        // A completed target shows only the star. Otherwise the chevron is shown,
                        // and the details panel is open or hidden depending on IsCollapsed. The
                        // chevron points up when collapsed and down when expanded, the same as in
                        // CollapseButtonClickEvent.
                        if (itemHolder.TargetItem.IsCompleted)
                        {
                            itemHolder.StarImageView.Visibility = ViewStates.Visible;
                            itemHolder.CollapseButton.Visibility = ViewStates.Gone;
                            itemHolder.InfoLayout.Visibility = ViewStates.Gone;
                        }
                        else
                        {
                            if (itemHolder.TargetItem.IsCollapsed)
                            {
                                itemHolder.StarImageView.Visibility = ViewStates.Gone;
                                itemHolder.CollapseButton.Visibility = ViewStates.Visible;
                                itemHolder.InfoLayout.Visibility = ViewStates.Gone;

                                itemHolder.CollapseButton.SetImageResource(Resource.Drawable.chevron_friendly_offer_up);
                            }
                            else
                            {
                                itemHolder.StarImageView.Visibility = ViewStates.Gone;
                                itemHolder.CollapseButton.Visibility = ViewStates.Visible;
                                itemHolder.InfoLayout.Visibility = ViewStates.Visible;

                                itemHolder.CollapseButton.SetImageResource(Resource.Drawable.chevron_friendly_offer_down);
                            }
                        }

                        // Each checkbox shows one half of IsCompleted: the first is checked when
                        // Code is not "0", the second when Qtd is positive.
                        if (itemHolder.TargetItem.ChallengeTarget.Code != "0")
                        {
                            itemHolder.RegisteredCheckBox.Checked = true;
                        }
                        else
                        {
                            itemHolder.RegisteredCheckBox.Checked = false;
                        }
                        if (itemHolder.TargetItem.ChallengeTarget.Qtd > 0)
                        {
                            itemHolder.MealCheckBox.Checked = true;
                        }
                        else
                        {
                            itemHolder.MealCheckBox.Checked = false;
                        }

                        itemHolder.CollapseButton.Click -= itemHolder.CollapseButtonClickEvent;
                        itemHolder.CollapseButton.Click += itemHolder.CollapseButtonClickEvent;
                        break;
                    case ViewType.RemainingInvites:
                        var remainingHolder = (RemainingInvitesViewHolder)holder;
                        // Formats the purple colour's ARGB value and the remaining invite count
                        // into the resource string before SetSpannableStringFromText handles it.
                        Utils.SetSpannableStringFromText(remainingHolder.RemainingTextView, string.Format(remainingHolder.ItemView.Context.Resources.GetString(Resource.String.friendly_offer_remaining_text), Utils.PurpleColor.ToArgb(), RemainingInvites));

                        remainingHolder.InviteButton.Click -= InviteButtonClicked;
                        remainingHolder.InviteButton.Click += InviteButtonClicked;
                        break;
                    case ViewType.Rules:
                        var rulesHolder = (RulesViewHolder)holder;
                        // Drawable resource IDs are formatted into the rules strings before
                        // SetSpannableStringFromText handles them.
                        Utils.SetSpannableStringFromText(rulesHolder.Rules1TextView, string.Format(rulesHolder.ItemView.Context.Resources.GetString(Resource.String.friendly_offer_rules_text1), Resource.Drawable.trophy_circle));
                        Utils.SetSpannableStringFromText(rulesHolder.Rules5TextView, string.Format(rulesHolder.ItemView.Context.Resources.GetString(Resource.String.friendly_offer_rules_text5), Resource.Drawable.friendly_offer_star));
                        break;
                }
            }

            /// <summary>
            /// Inflates a separate layout for each ViewType without attaching it to the parent, as
            /// a RecyclerView requires. An unknown type gives a null holder.
            /// </summary>
            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                RecyclerView.ViewHolder result;
                var holderType = (ViewType)viewType;

                switch (holderType)
                {
                    case ViewType.Main:
                        var root0 = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.FriendlyOfferChallengeMainItemTemplate, parent, false);
                        result = new MainViewHolder(root0);
                        break;
                    case ViewType.InvitedTitle:
                        var root1 = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.FriendlyOfferChallengeInvitedTitleItemTemplate, parent, false);
                        result = new InvitedTitleViewHolder(root1);
                        break;
                    case ViewType.Target:
                        var root2 = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.FriendlyOfferChallengeTargetItemTemplate, parent, false);
                        result = new TargetViewHolder(root2);
                        break;
                    case ViewType.RemainingInvites:
                        var root3 = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.FriendlyOfferChallengeRemainingInvitesItemTemplate, parent, false);
                        result = new RemainingInvitesViewHolder(root3);
                        break;
                    case ViewType.Rules:
                        var root5 = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.FriendlyOfferChallengeRulesItemTemplate, parent, false);
                        result = new RulesViewHolder(root5);
                        break;
                    default:
                        result = null;
                        break;
                }
                return result;
            }

            /// <summary>
            /// Position 0 is always Main. With an invited section, position 1 is the title,
            /// positions 2 to TargetCount+1 are targets, and the next one is RemainingInvites if
            /// CanInvite. Any later position, or position 1 when there is no section, is Rules.
            /// Example: 3 targets with CanInvite gives 0 Main, 1 title, 2–4 targets, 5 remaining, 6
            /// Rules.
            /// </summary>
            public override int GetItemViewType(int position)
            {
                if (position == 0)
                    return (int)ViewType.Main;

                if (CanInvite || TargetCount > 0)
                {
                    if (position == 1)
                        return (int)ViewType.InvitedTitle;

                    var offset_position = position - 2;

                    if (TargetCount > 0 && offset_position < TargetCount)
                        return (int)ViewType.Target;

                    if (CanInvite && offset_position == TargetCount)
                        return (int)ViewType.RemainingInvites;
                }
                return (int)ViewType.Rules;
            }
            #endregion

            #region RecyclerViewHolders

            /// <summary>
            /// Values are passed to RecyclerView as int view types and cast back in
            /// OnCreateViewHolder and OnBindViewHolder.
            /// </summary>
            private enum ViewType
            {
                Main = 0,
                InvitedTitle = 1,
                Target = 2,
                RemainingInvites = 3,
                Rules = 4,
            }
            private class MainViewHolder : RecyclerView.ViewHolder
            {
                public TextView DishTitleTextView { get; set; }
                public ImageView DishImageView { get; set; }
                
                public ImageButton BackButton { get; set; }
                public Button InviteButton { get; set; }
                public Button InvitedFriendsButton { get; set; }
                public Button RulesButton { get; set; }

                public MainViewHolder(View itemView) : base(itemView)
                {
                    DishTitleTextView = itemView.FindViewById<TextView>(Resource.Id.friendly_offer_main_dish_title);
                    DishImageView = itemView.FindViewById<ImageView>(Resource.Id.friendly_offer_main_dish_image);
                    BackButton = itemView.FindViewById<ImageButton>(Resource.Id.friendly_offer_main_back);
                    InviteButton = itemView.FindViewById<Button>(Resource.Id.friendly_offer_main_invite);
                    InvitedFriendsButton = itemView.FindViewById<Button>(Resource.Id.friendly_offer_main_invited);
                    RulesButton = itemView.FindViewById<Button>(Resource.Id.friendly_offer_main_rules);
                }

                /// <summary>
                /// Runs on a timer thread, so all view work is posted to the UI thread. The view
                /// fades out for 330 ms and then takes the dish at CurrentDishIndex. It fades back
                /// in, and the fade-in's end handler moves the index forward, wrapping to 0 once it
                /// would reach Dishes.Count. Because ApplyData resets the index to 0, the first
                /// tick shows the first dish.
                /// </summary>
                public void DishTimerElapsedEvent(object sender, ElapsedEventArgs e)
                {
                    CurrentActivity.RunOnUiThread(() =>
                    {
                        // Exceptions thrown while building and starting the fade-out are caught
                        // and discarded. Code inside the AnimationEnd handlers runs later, outside
                        // this try.
                        try
                        {
                            var duration = 330;

                            var fadeOut = new Android.Views.Animations.AlphaAnimation(1.0f, 0.0f) { Duration = duration };
                            fadeOut.AnimationEnd += (c, d) =>
                            {
                                DishTitleTextView.Text = CurrentActivity.GetString(Dishes[CurrentDishIndex].TitleResourceID);
                                DishImageView.SetImageResource(Dishes[CurrentDishIndex].ImageResourceID);

                                var fadeIn = new Android.Views.Animations.AlphaAnimation(0.0f, 1.0f) { Duration = duration };
                                fadeIn.AnimationEnd += (x, s) =>
                                {
                                    if (CurrentDishIndex + 1 >= Dishes.Count)
                                    {
                                        CurrentDishIndex = 0;
                                    }
                                    else
                                    {
                                        CurrentDishIndex++;
                                    }
                                };
                                DishTitleTextView.StartAnimation(fadeIn);
                                DishImageView.StartAnimation(fadeIn);
                            };
                            DishTitleTextView.StartAnimation(fadeOut);
                            DishImageView.StartAnimation(fadeOut);
                        }
                        catch (Exception)
                        {

                        }
                    });
                }
            }
            private class InvitedTitleViewHolder : RecyclerView.ViewHolder
            {
                public InvitedTitleViewHolder(View itemView) : base(itemView)
                {

                }
            }
            private class TargetViewHolder : RecyclerView.ViewHolder
            {
                public TextView NameTextView { get; set; }
                public TextView PhoneTextView { get; set; }
                public ImageButton CollapseButton { get; set; }
                public ImageView StarImageView { get; set; }
                public RelativeLayout InfoLayout { get; set; }
                public CheckBox RegisteredCheckBox { get; set; }
                public CheckBox MealCheckBox { get; set; }

                public ChallengeTargetItem TargetItem { get; set; }

                public TargetViewHolder(View itemView) : base(itemView)
                {
                    NameTextView = itemView.FindViewById<TextView>(Resource.Id.friendly_offer_target_name);
                    PhoneTextView = itemView.FindViewById<TextView>(Resource.Id.friendly_offer_target_phone);
                    CollapseButton = itemView.FindViewById<ImageButton>(Resource.Id.friendly_offer_target_collapse);
                    StarImageView = itemView.FindViewById<ImageView>(Resource.Id.friendly_offer_target_star);
                    InfoLayout = itemView.FindViewById<RelativeLayout>(Resource.Id.friendly_offer_target_info_layout);
                    RegisteredCheckBox = itemView.FindViewById<CheckBox>(Resource.Id.friendly_offer_target_registered);
                    MealCheckBox = itemView.FindViewById<CheckBox>(Resource.Id.friendly_offer_target_meal);
                }

                /// <summary>
                /// Flips the item's IsCollapsed flag, so the state survives rebinding, and animates
                /// the details panel. When collapsing, the panel slides up by its own height and
                /// fades out, and it is set to Gone only after the animation ends. When expanding,
                /// it is made visible first so the slide back to 0 can be seen.
                /// </summary>
                public void CollapseButtonClickEvent(object sender, EventArgs e)
                {
                    // Nothing happens if the holder has not been bound to an item yet.
                    if (TargetItem == null)
                        return;

                    TargetItem.IsCollapsed = !TargetItem.IsCollapsed;
                    if (TargetItem.IsCollapsed)
                    {
                        CollapseButton.SetImageResource(Resource.Drawable.chevron_friendly_offer_up);
                        InfoLayout.Animate().TranslationY(-InfoLayout.Height).Alpha(0).SetDuration(300).WithEndAction(new Java.Lang.Runnable(() =>
                        {
                            InfoLayout.Visibility = ViewStates.Gone;
                        }));
                    }
                    else
                    {
                        CollapseButton.SetImageResource(Resource.Drawable.chevron_friendly_offer_down);
                        InfoLayout.Visibility = ViewStates.Visible;
                        InfoLayout.Animate().TranslationY(0).Alpha(1).SetDuration(300);
                    }
                }
            }
            private class RemainingInvitesViewHolder : RecyclerView.ViewHolder
            {
                public TextView RemainingTextView { get; set; }
                public Button InviteButton { get; set; }

                public RemainingInvitesViewHolder(View itemView) : base(itemView)
                {
                    RemainingTextView = itemView.FindViewById<TextView>(Resource.Id.friendly_offer_remaining_text);
                    InviteButton = itemView.FindViewById<Button>(Resource.Id.friendly_offer_remaining_invite);
                }
            }
            private class RulesViewHolder : RecyclerView.ViewHolder
            {
                public TextView Rules1TextView { get; set; }
                public TextView Rules5TextView { get; set; }

                public RulesViewHolder(View itemView) : base(itemView)
                {
                    Rules1TextView = itemView.FindViewById<TextView>(Resource.Id.friendly_offer_rules1);
                    Rules5TextView = itemView.FindViewById<TextView>(Resource.Id.friendly_offer_rules5);
                }
            }
            #endregion
        }

        /// <summary>
        /// A smooth scroller whose VerticalSnapPreference of SnapToStart lines the target row up
        /// with the top of the list. The invited-friends and rules buttons use it.
        /// </summary>
        private class LinearLayoutSmoothScroller : LinearSmoothScroller
        {
            public LinearLayoutSmoothScroller(Context context) : base(context)
            {

            }

            /// <summary>
            /// The handle-based constructor that Xamarin.Android uses when it wraps an existing
            /// Java object.
            /// </summary>
            protected LinearLayoutSmoothScroller(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
            {

            }

            protected override int VerticalSnapPreference => SnapToStart;
        }
        #endregion

        #region Data
        /// <summary>
        /// Declared async void, so it is started without being awaited. It shows the loading
        /// indicator and fetches the challenges off the UI thread. On a null result it shows an
        /// error dialog whose button navigates back. Otherwise it builds the fragment's data and
        /// calls ApplyData on the UI thread.
        /// </summary>
        private async void LoadDataAsync()
        {
            RunOnUIThread(() =>
            {
                LoadingComponent.ToggleLoading(true);
            });

            List<LoyaltyChallenge> challenges = null;
            await Task.Run(() =>
            {
                var queryResult = DroidManager.Instance.LoyaltyManager.GetClientInviteChallenges();
                challenges = queryResult?.ToList();
            });
            if (challenges == null)
            {
                RunOnUIThread(() =>
                {
                    LoadingComponent.ToggleLoading(false);

                    AlertDialogError alertDialog = null;
                    alertDialog = new AlertDialogError(Activity, GetString(Resource.String.unavailable), GetString(Resource.String.dialog_unable_to_load_message), null, (c, e) =>
                    {
                        alertDialog.Dismiss();
                        RequestReturnNavigation(false);
                    });
                    alertDialog.Show();
                });
                return;
            }

            await Task.Run(() =>
            {
                // Only the first challenge of each type is used. If one of them is missing, its
                // property stays null, and OnViewCreated will fetch again the next time the view
                // is created.
                InviteChallenge = challenges.FirstOrDefault(query => query.ChallengeType == (int)ChallengeType.Invite);
                RankChallenge = challenges.FirstOrDefault(query => query.ChallengeType == (int)ChallengeType.Rank);

                // Always set to a new list, even when there is no invite challenge. New items
                // start expanded because IsCollapsed defaults to false.
                TargetItems = new List<ChallengeTargetItem>();
                if (InviteChallenge?.ChallengesTargetsCompleted != null)
                {
                    foreach (var challengeTarget in InviteChallenge.ChallengesTargetsCompleted)
                    {
                        TargetItems.Add(new ChallengeTargetItem()
                        {
                            ChallengeTarget = challengeTarget
                        });
                    }
                }
            });

            RunOnUIThread(() =>
            {
                ApplyData();

                LoadingComponent.ToggleLoading(false);
            });
        }

        /// <summary>
        /// Must run on the UI thread. It stops any earlier dish timer and attaches a new adapter
        /// over the current data, wiring its four events to this fragment's handlers. It then
        /// creates the scroller and starts a new auto-repeating five-second timer. The dish index
        /// is reset so rotation begins at the first dish.
        /// </summary>
        private void ApplyData()
        {
            if (DishTimer != null)
            {
                DishTimer.Stop();
            }
            // The adapter receives references to the fragment's lists and challenges, not copies,
            // so a later reload reaches the screen only through a new call to ApplyData.
            ItemsRecyclerViewAdapter = new FriendlyOfferChallengeAdapter()
            {
                InviteChallenge = InviteChallenge,
                RankChallenge = RankChallenge,
                TargetItems = TargetItems
            };

            ItemsRecyclerViewAdapter.BackButtonClicked -= BackButtonClickEvent;
            ItemsRecyclerViewAdapter.BackButtonClicked += BackButtonClickEvent;

            ItemsRecyclerViewAdapter.InviteButtonClicked -= InviteButtonClickEvent;
            ItemsRecyclerViewAdapter.InviteButtonClicked += InviteButtonClickEvent;

            ItemsRecyclerViewAdapter.InvitedFriendsButtonClicked -= InvitedFriendsButtonClickEvent;
            ItemsRecyclerViewAdapter.InvitedFriendsButtonClicked += InvitedFriendsButtonClickEvent;

            ItemsRecyclerViewAdapter.RulesButtonClicked -= RulesButtonClickEvent;
            ItemsRecyclerViewAdapter.RulesButtonClicked += RulesButtonClickEvent;

            ItemsRecyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            ItemsRecyclerView.SetAdapter(ItemsRecyclerViewAdapter);
            Scroller = new LinearLayoutSmoothScroller(Context);

            // AutoReset makes Elapsed fire every 5000 ms until Stop is called. Main rows bound
            // after this subscribe through DishTimerElapsed.
            DishTimer = new Timer()
            {
                AutoReset = true,
                Enabled = true,
                Interval = TimeSpan.FromSeconds(5).TotalMilliseconds
            };
            CurrentDishIndex = 0;
            DishTimer.Start();
        }

        /// <summary>
        /// Sends one invite off the UI thread and shows a dialog for the returned code. It reads
        /// InviteChallenge.Id, so it needs a loaded invite challenge. InviteButtonClickEvent only
        /// reaches it when CanInvite, and CanInvite implies one.
        /// </summary>
        private async void RegisterInviteAsync(string name, string phoneNumber)
        {
            RunOnUIThread(() =>
            {
                LoadingComponent.ToggleLoading(true);
            });

            // Stays -1 if the call never assigns it, which ends in the generic error branch.
            int returnCode = -1;
            await Task.Run(() =>
            {
                returnCode = DroidManager.Instance.LoyaltyManager.RegisterChallengeInvite(new ChallengesInviteRequest()
                {
                    Invite_Name = name,
                    MobilePhone = phoneNumber,
                    ChallengeCode = InviteChallenge.Id
                });
            });

            RunOnUIThread(() =>
            {
                LoadingComponent.ToggleLoading(false);

                string title = null;
                string message = null;

                // 0 selects the success strings, and 101 and 102 select their own resource strings
                // (102 with no message). Any other value selects the generic error title and
                // message.
                switch (returnCode)
                {
                    case 0:
                        title = GetString(Resource.String.friendly_offer_invite_success_title);
                        message = GetString(Resource.String.friendly_offer_invite_success_message);
                        break;
                    case 101:
                        title = GetString(Resource.String.friendly_offer_invite_error_already_exists_title);
                        message = GetString(Resource.String.friendly_offer_invite_error_already_exists_message);
                        break;
                    case 102:
                        title = GetString(Resource.String.friendly_offer_invite_error_already_invited_title);
                        message = null;
                        break;
                    default:
                        title = GetString(Resource.String.error);
                        message = GetString(Resource.String.dialog_error_message);
                        break;
                }

                if (returnCode == 0)
                {
                    AlertDialogMessage successDialog = null;
                    // The dialog's share button reloads the challenge data so the new invitee
                    // appears in the list. It then opens a plain-text share chooser whose text is
                    // built from the invitee's name and a fixed link.
                    successDialog = new AlertDialogMessage(Activity, title, message, null, null, Resources.GetString(Resource.String.share), (c, e) =>
                    {
                        successDialog.Dismiss();

                        LoadDataAsync();

                        var sendIntent = new Intent(Intent.ActionSend);
                        string urlTuga = "https://campaign.example/invite";
                        sendIntent.PutExtra(Intent.ExtraText, string.Format(GetString(Resource.String.friendly_offer_invite_share_message), name, urlTuga));
                        sendIntent.SetType("text/plain");
                        StartActivity(Intent.CreateChooser(sendIntent, Resources.GetString(Resource.String.share)));
                    });
                    successDialog.Show();
                }
                else
                {
                    new AlertDialogError(Activity, title, message, null, null).Show();
                }
            });
        }

        #endregion

        #region UI Events

        private void BackButtonClickEvent(object sender, EventArgs e)
        {
            RequestReturnNavigation(false);
        }

        /// <summary>
        /// If an invite is possible, it opens the invite form. Otherwise it explains the block with
        /// the rank challenge's progress and offers to open the challenges screen.
        /// </summary>
        private void InviteButtonClickEvent(object sender, EventArgs e)
        {
            if (ItemsRecyclerViewAdapter.CanInvite)
            {
                AlertDialogFriendlyOfferInvite inviteAlert = null;
                inviteAlert = new AlertDialogFriendlyOfferInvite(Activity, (c, q) =>
                {
                    // Returns without dismissing when the name is blank or the phone fails
                    // ValidatePortuguesePhoneNumber, so the form stays open for correction. The
                    // values are read before Dismiss and then passed to the async registration.
                    if (string.IsNullOrWhiteSpace(inviteAlert.NameInputText) || !IxroVex.Unified.UnifiedUtils.ValidatePortuguesePhoneNumber(inviteAlert.PhoneInputText))
                        return;

                    var name = inviteAlert.NameInputText;
                    var mobilePhone = inviteAlert.PhoneInputText;
                    inviteAlert.Dismiss();
                    RegisterInviteAsync(name, mobilePhone);
                });
                inviteAlert.Show();
            }
            else
            {
                AlertDialogFriendlyOfferNotAllowed notAllowedAlert = null;
                notAllowedAlert = new AlertDialogFriendlyOfferNotAllowed(Activity, (c, by) =>
                {
                    notAllowedAlert.Dismiss();
                    RequestNavigationTo(new ChallengesFragment(), null, true, TransitionAnimation.SlideRight, addToBackStack: true);
                });
                // Every rank value falls back to 0 when no rank challenge was loaded, so the
                // dialog still opens with empty progress.
                notAllowedAlert.RankMaxProgress = RankChallenge?.TargetCount ?? 0;
                notAllowedAlert.RankProgress = RankChallenge?.TargetProgress ?? 0;

                notAllowedAlert.RankText = string.Format(GetString(Resource.String.challenges_rank), RankChallenge?.RankKevel ?? 0);
                notAllowedAlert.PointsText = string.Format(GetString(Resource.String.alert_friendly_offer_not_allowed_points), Utils.PurpleColor.ToArgb(), RankChallenge?.TargetProgress ?? 0, RankChallenge?.TargetCount ?? 0);
                notAllowedAlert.ProgressText = string.Format(GetString(Resource.String.alert_friendly_offer_not_allowed_progress_message), DroidManager.Configuration.AppConfig.Color_1.ToArgb(), Resource.Drawable.alert_friendly_offer_not_allowed_challenges);

                notAllowedAlert.Show();
            }
        }

        /// <summary>
        /// Position 1 is the invited-title row whenever this button is visible, because Main hides
        /// the button when there is no invited section. The scroller then lines that row up with
        /// the top of the list.
        /// </summary>
        private void InvitedFriendsButtonClickEvent(object sender, EventArgs e)
        {
            var layoutManager = ItemsRecyclerView.GetLayoutManager() as LinearLayoutManager;
            if (layoutManager == null)
                return;

            Scroller.TargetPosition = 1;
            layoutManager.StartSmoothScroll(Scroller);
        }

        /// <summary>
        /// The last position is always the Rules row, whichever other rows are present.
        /// </summary>
        private void RulesButtonClickEvent(object sender, EventArgs e)
        {
            var layoutManager = ItemsRecyclerView.GetLayoutManager() as LinearLayoutManager;
            if (layoutManager == null)
                return;

            Scroller.TargetPosition = ItemsRecyclerViewAdapter.ItemCount - 1;
            layoutManager.StartSmoothScroll(Scroller);
        }

        #endregion

        #region Overrides

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var rootView = inflater.Inflate(Resource.Layout.FriendlyOfferChallengeFragmentLayout, container, false);
            return rootView;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // A fragment that still holds all three values from an earlier load rebuilds its list
            // from them. Otherwise the data is fetched first.
            if (InviteChallenge == null || RankChallenge == null || TargetItems == null)
            {
                LoadDataAsync();
            }
            else
            {
                ApplyData();
            }
        }

        /// <summary>
        /// Stops the dish rotation while the fragment is not visible. The next ApplyData creates
        /// and starts a new timer.
        /// </summary>
        public override void OnStop()
        {
            base.OnStop();
            if (DishTimer != null)
            {
                DishTimer.Stop();
            }
        }

        #endregion
    }
}
