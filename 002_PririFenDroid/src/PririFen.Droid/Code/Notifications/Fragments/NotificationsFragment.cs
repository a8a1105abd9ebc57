/*
 * Builds the notifications screen: a background task loads inbox messages, links challenge-type
 * messages to loyalty challenges by trophy id, marks unread messages as read, and keeps the
 * results in the shared Notifications list, which the adapter then renders. Tapping an enabled row
 * raises an event from ViewHolder through Adapter to the fragment, which resolves the linked news
 * item, rated transaction or challenge on a worker thread and navigates to it on the UI thread.
 * Swiping a row left archives its message and removes it from the adapter's own copy of the list,
 * while ItemTouchHelperCallback and ItemDecoration paint the swipe and the closing gap. Loading
 * runs on every OnStart, and each load builds a fresh adapter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using static PririFen.Droid.Code.Activity;
using PririFen.Droid.Code.Challenges.Fragments;
using PririFen.Droid.Code.Components;
using PririFen.Droid.Code.History.Fragments;
using PririFen.Droid.Code.Highlights.Fragments;
using RestaurantApp;
using RestaurantApp.Model;
using Unified.Droid;
using Unified.Droid.Extensions;
using Unified.Droid.Utils;

namespace PririFen.Droid.Code.Notifications.Fragments
{
    public class NotificationsFragment : Fragment
    {
        /// <summary>
        /// The list is looked up from View on every access, so it is only usable between
        /// OnViewCreated and view destruction.
        /// </summary>
        private RecyclerView NotificationsView => View.FindViewById<RecyclerView>(Resource.Id.notifications_list);

        /// <summary>
        /// Pairs an inbox message with the challenge it links to; Challenge stays null for other
        /// message types or when no match was found.
        /// </summary>
        private class Notification
        {
            public InboxMessage Message { get; set; }

            public LoyaltyChallenge Challenge { get; set; }
        }

        /// <summary>
        /// Rebuilt by each load on a worker thread and read on the UI thread once the task
        /// completes; the adapter receives this same list reference.
        /// </summary>
        private List<Notification> Notifications { get; set; }

        /// <summary>
        /// async void, so it returns at the first await and any exception in the body is not
        /// observed by OnStart.
        /// </summary>
        private async void LoadNotificationsAsync()
        {
            RunOnUIThread(() => { LoadingComponent.ToggleLoading(true); });
            await Task.Run(() =>
            {
                // Load all inbox messages.
                Notifications = new List<Notification>();
                // The list is replaced before fetching, so an empty inbox leaves an empty list
                // rather than null and no error dialog is shown.
                var messages = DroidManager.Instance.GetInboxMessages(true);
                if (messages != null && messages.Any())
                {
                    // Collects distinct trophy ids from challenge messages so challenges are
                    // fetched in one call; for example, LinkPathIds "12", "12" and "40" give [12,
                    // 40].
                    var trophieUniqueIds = messages.Where(query => query.GetNotificationType() == IxroVexExtensions.NotificationType.Challenge 
                                                                   && !string.IsNullOrWhiteSpace(query.LinkPathId))
                        .Select(query => long.Parse(query.LinkPathId))
                        .Distinct()
                        .ToList();

                    // Starts as an empty list so that the lookup below finds nothing when no
                    // challenge messages exist.
                    var challenges = new List<LoyaltyChallenge>();
                    if (trophieUniqueIds != null && trophieUniqueIds.Any())
                    {
                        challenges = DroidManager.Instance.LoyaltyManager.GetClientChallengesByTrophies(trophieUniqueIds);
                    }

                    foreach (var message in messages)
                    {
                        // Each unread message is marked read on first display; a failure is
                        // ignored so one message cannot stop the rest from loading.
                        if (!message.ClientHasRead)
                        {
                            // mark read upont being notified. 
                            try
                            {
                                message.MarkAsRead(DroidManager.Instance);
                            }
                            catch (Exception)
                            {
                                // no-op Exception.
                            }
                        }

                        LoyaltyChallenge notificationChallenge = null;
                        if (message.GetNotificationType() == IxroVexExtensions.NotificationType.Challenge && !string.IsNullOrWhiteSpace(message.LinkPathId))
                        {
                            // Picks the first challenge that has a trophy with the message's id;
                            // with no match the row is shown without a linked object.
                            notificationChallenge = challenges?.FirstOrDefault(challenge => challenge.ChallengesTrophies.FirstOrDefault(trophy => trophy.TrophieUniqueId == long.Parse(message.LinkPathId)) != null);
                        }

                        Notifications.Add(new Notification
                        {
                            Message = message,
                            Challenge = notificationChallenge
                        });
                    }
                }
            });
            RunOnUIThread(() =>
            {
                // Evaluated after the loop, so it reflects whatever ClientHasRead holds once the
                // MarkAsRead calls have run.
                FooterComponent.SetNotificationsPending(Notifications?.Any(query => !query.Message.ClientHasRead) == true);
                
                ApplyNotifications();
                LoadingComponent.ToggleLoading(false);
            });
        }

        /// <summary>
        /// Called on the UI thread after each load; it replaces the adapter and attaches a
        /// left-swipe touch helper and a gap-drawing decoration to the list.
        /// </summary>
        private void ApplyNotifications()
        {
            if (Notifications == null)
            {
                // Shown only when Notifications is null, which the load path reaches only if it
                // never assigned the list.
                new AlertDialogError(Activity, GetString(Resource.String.unavailable), GetString(Resource.String.dialog_unable_to_load_message)).Show();
                return;
            }

            RecyclerView.LayoutManager layoutManager = new LinearLayoutManager(Context);
            var adapter = new Adapter(Activity, Notifications);
            adapter.NotificationSelected += NotificationSelectedEvent;
            
            NotificationsView.SetLayoutManager(layoutManager);
            NotificationsView.SetAdapter(adapter);
            
            // Drag directions 0 and swipe direction Left: rows cannot be reordered and only a
            // leftward swipe dismisses them.
            var touchHelperCallback = new ItemTouchHelperCallback(0, ItemTouchHelper.Left);
            touchHelperCallback.Swiped += SwipedEvent;
            
            var itemTouchHelper = new ItemTouchHelper(touchHelperCallback);
            itemTouchHelper.AttachToRecyclerView(NotificationsView);
            NotificationsView.AddItemDecoration(new ItemDecoration());
        }

        /// <summary>
        /// Runs on a worker thread; it resolves the object a tapped notification points to, leaving
        /// it null when the id does not parse or nothing is found.
        /// </summary>
        private void LoadObject(Notification notification)
        {
            IxroVexExtensions.NotificationType notificationType = notification.Message.GetNotificationType();
            object notificationObject = null;
            switch (notificationType)
            {
                case IxroVexExtensions.NotificationType.News:
                    // News ids are parsed as int; a non-numeric LinkPathId leaves the object null,
                    // and NavigateToObject then shows the unavailable dialog.
                    if (int.TryParse(notification.Message.LinkPathId, out var newsId))
                    {
                        notificationObject = DroidManager.Instance.LoyaltyManager.GetCMSByID(newsId);
                    }

                    break;

                case IxroVexExtensions.NotificationType.Rating:
                    // Rating messages carry a transaction id parsed as decimal; only the first
                    // transaction returned is used.
                    if (decimal.TryParse(notification.Message.LinkPathId, out var transactionId))
                    {
                        var transaction = DroidManager.Instance.LoyaltyManager.GetTransactionsWithItemsDetails(transactionId)?.FirstOrDefault();
                        if (transaction != null)
                        {
                            StoreObject store = null;
                            try
                            {
                                // A failed store lookup is swallowed so the review can still open
                                // without store and brand.
                                store = DroidManager.Instance.GetStore(transaction.HardLock);
                            }
                            catch (Exception)
                            {
                                // no-op Exception.
                            }

                            var historyItem = new HistoryFragment.HistoryItem
                            {
                                Store = store,
                                Brand = store != null ? DroidManager.Instance.GetBrands().FirstOrDefault(query => query.BrandID == store.store.BrandID) : null,
                                LoyaltyTransaction = transaction,
                                InboxMessage = notification.Message
                            };
                            notificationObject = historyItem;
                        }
                    }

                    break;

                case IxroVexExtensions.NotificationType.Challenge:
                    // The challenge was already matched during loading, so no further lookup is
                    // needed here.
                    notificationObject = notification.Challenge is object challenge
                        ? challenge
                        : null;

                    break;
            }

            // Navigation and dialogs touch views, so they are sent back to the UI thread.
            RunOnUIThread(() => { NavigateToObject(notificationType, notificationObject); });
        }

        /// <summary>
        /// Every path hides the loading indicator first; a null object, or a transaction that can
        /// no longer be rated, ends in the same unavailable dialog.
        /// </summary>
        private void NavigateToObject(IxroVexExtensions.NotificationType notificationType, object notificationObject)
        {
            LoadingComponent.ToggleLoading(false);
            if (notificationObject == null)
            {
                new AlertDialogError(Activity, GetString(Resource.String.unavailable), GetString(Resource.String.notifications_dialog_unable_to_load_message)).Show();
                return;
            }

            switch (notificationType)
            {
                case IxroVexExtensions.NotificationType.News:
                    if (notificationObject is Cms news)
                    {
                        RequestNavigationTo(new HighlightDetailsFragment(news), default, true, TransitionAnimation.SlideRight, addToBackStack: true);
                    }

                    break;

                case IxroVexExtensions.NotificationType.Rating:
                    if (notificationObject is HistoryFragment.HistoryItem historyItem)
                    {
                        // A review screen is opened only while the transaction still allows
                        // rating.
                        if (historyItem.LoyaltyTransaction.CanRate() is var isRatingAvailable && !isRatingAvailable)
                        {
                            new AlertDialogError(Activity, GetString(Resource.String.unavailable), GetString(Resource.String.notifications_dialog_unable_to_load_message)).Show();
                            return;
                        }

                        RequestNavigationTo(new HistoryReviewFragment(historyItem), default, true, TransitionAnimation.SlideRight, addToBackStack: true);
                    }

                    break;

                case IxroVexExtensions.NotificationType.Challenge:
                    if (notificationObject is LoyaltyChallenge loyaltyChallenge)
                    {
                        RequestNavigationTo(new WallOfFameFragment(loyaltyChallenge), default, true, TransitionAnimation.SlideRight, addToBackStack: true);
                    }

                    break;
            }
        }

        /// <summary>
        /// Handler for the adapter's NotificationSelected event; the worker task calls LoadObject,
        /// which continues on the UI thread.
        /// </summary>
        private void NotificationSelectedEvent(object sender, Notification e)
        {
            LoadingComponent.ToggleLoading(false);
            // Execute on a separate thread since obj can be  rather heavy.
            Task.Run(() => LoadObject(e));
        }

        /// <summary>
        /// Raised by ItemTouchHelperCallback with the swiped ViewHolder as sender; other senders
        /// are ignored.
        /// </summary>
        private void SwipedEvent(object sender, EventArgs e)
        {
            if (!(sender is ViewHolder viewHolder))
            {
                return;
            }

            // The message is archived before the row is removed from the list.
            viewHolder.Notification.Message.ArchiveMessage(DroidManager.Instance);

            var adapter = NotificationsView.GetAdapter() as Adapter;
            // Keeps every item except the one at the holder's current position; for example,
            // swiping position 2 of 5 leaves items 0, 1, 3 and 4. Only the adapter's list is
            // replaced, and the fragment's Notifications still contains the item.
            adapter.Notifications = adapter.Notifications.Where((item, index) => index != viewHolder.BindingAdapterPosition).ToList();
            // Notifying a single removal lets the item animator slide the rows below upward, which
            // ItemDecoration paints behind.
            adapter.NotifyItemRemoved(viewHolder.BindingAdapterPosition);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.NotificationsFragmentLayout, container, attachToRoot: false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Setup
            EnableFooterComponent(FooterComponent.NavigationItems.Notifications);
            HookHeaderComponent(GetString(Resource.String.notifications));

            HeaderComponent.SetBackView();

            // Messaging
            var message = GetString(Resource.String.notifications_header_message);
            if (!string.IsNullOrWhiteSpace(message))
            {
                HeaderComponent.SetMessage(message);
            }
        }

        /// <summary>
        /// Loading here means the list is rebuilt, and messages marked read again, each time the
        /// fragment becomes visible.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();
            LoadNotificationsAsync();
        }

        /// <summary>
        /// Renders the notification list and forwards each row's selection up to the fragment.
        /// </summary>
        private class Adapter : RecyclerView.Adapter
        {
            public event EventHandler<Notification> NotificationSelected;

            private Activity Activity { get; set; }

            public List<Notification> Notifications { get; set; }

            public Adapter(Activity activity, List<Notification> notifications)
            {
                Activity = activity;
                Notifications = notifications;
            }

            /// <summary>
            /// A null list counts as empty rather than throwing.
            /// </summary>
            public override int ItemCount => Notifications?.Count ?? 0;

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                var notification = Notifications[position];
                var viewHolder = holder as ViewHolder;
                viewHolder.SetNotification(Activity, notification);

                // Adds 0.1 per place from the end, so with 5 items and a base of 2 the first row
                // gets 2.5 and the last 2.1, and earlier rows sit above later ones; the base
                // result is passed through ScreenUtils.GetPixels before use.
                if (DroidManager.Configuration.AppConfig.NotificationsPageConfig.ItemElevation > 0)
                    viewHolder.RootLayout.Elevation = (float)ScreenUtils.GetPixels(DroidManager.Configuration.AppConfig.NotificationsPageConfig.ItemElevation +
                                                      (ItemCount - position) * 0.1);
            }

            /// <summary>
            /// Each new holder is subscribed exactly once here, since holders are reused rather
            /// than recreated on rebind.
            /// </summary>
            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                var viewHolder = new ViewHolder(LayoutInflater.FromContext(parent.Context).Inflate(Resource.Layout.NotificationItemTemplate, parent, attachToRoot: false));
                viewHolder.NotificationSelected += NotificationSelectedEvent;
                return viewHolder;
            }

            private void NotificationSelectedEvent(object sender, Notification e)
            {
                NotificationSelected?.Invoke(sender, e);
            }
        }

        /// <summary>
        /// Binds one notification row and raises NotificationSelected with its current Notification
        /// when the row button is clicked.
        /// </summary>
        private class ViewHolder : RecyclerView.ViewHolder
        {
            public event EventHandler<Notification> NotificationSelected;

            /// <summary>
            /// Child views are looked up on every access rather than cached.
            /// </summary>
            public RelativeLayout RootLayout => ItemView.FindViewById<RelativeLayout>(Resource.Id.notification_item_root_layout);

            private ImageView IconView => ItemView.FindViewById<ImageView>(Resource.Id.notification_icon);

            private TextView TitleView => ItemView.FindViewById<TextView>(Resource.Id.notification_title);

            private TextView SummaryView => ItemView.FindViewById<TextView>(Resource.Id.notification_summary);

            private ImageView ForwardView => ItemView.FindViewById<ImageView>(Resource.Id.notification_forward);

            private Button NotificationButton => ItemView.FindViewById<Button>(Resource.Id.notification_item_button);

            /// <summary>
            /// Replaced on each bind, so clicks and swipes always report the notification last
            /// bound to this recycled holder.
            /// </summary>
            public Notification Notification { get; private set; }

            public ViewHolder(View itemView) : base(itemView)
            {
            }

            /// <summary>
            /// Chooses the icon from the notification type and decides whether the row can open a
            /// linked object: News and Rating need a non-blank LinkPathId, Challenge needs a
            /// matched challenge, and every other type stays disabled.
            /// </summary>
            public void SetNotification(Activity activity, Notification notification)
            {
                Notification = notification;

                string subject = "";
                string message = "";
                bool hasReadObject = false;

                if (Notification != null)
                {
                    switch (Notification.Message.GetNotificationType())
                    {
                        case IxroVexExtensions.NotificationType.Point:
                            IconView.SetImageResource(Resource.Drawable.notifications_qrcode);
                            IconView.SetColorFilter(DroidManager.Configuration.AppConfig.Color_1);
                            break;

                        case IxroVexExtensions.NotificationType.News:
                            IconView.SetImageResource(Resource.Drawable.notifications_news);
                            IconView.SetColorFilter(DroidManager.Configuration.AppConfig.Color_1);

                            // check for object
                            if (!string.IsNullOrWhiteSpace(Notification.Message.LinkPathId))
                            {
                                hasReadObject = true;
                            }

                            break;

                        case IxroVexExtensions.NotificationType.Order:
                            IconView.SetImageResource(Resource.Drawable.notification_order);
                            IconView.SetColorFilter(DroidManager.Configuration.AppConfig.Color_1);
                            break;

                        case IxroVexExtensions.NotificationType.Rating:
                            IconView.SetImageResource(Resource.Drawable.notification_review);
                            IconView.SetColorFilter(DroidManager.Configuration.AppConfig.Color_1);
                            if (!string.IsNullOrWhiteSpace(Notification.Message.LinkPathId))
                            {
                                hasReadObject = true;
                            }

                            break;

                        case IxroVexExtensions.NotificationType.Challenge:
                            IconView.LoadImage(activity, Notification.Challenge?.Image);
                            IconView.SetColorFilter(DroidManager.Configuration.AppConfig.Color_1);
                            if (Notification.Challenge is object)
                            {
                                hasReadObject = true;
                            }

                            break;

                        default:
                            // Unknown types clear both image and tint so a recycled holder does
                            // not show the previous row's icon.
                            IconView.SetImageBitmap(null);
                            IconView.ClearColorFilter();
                            break;
                    }

                    subject = notification.Message.MessageSubject;
                    message = notification.Message.MessageText;
                }

                // Removing before adding keeps exactly one click handler when a holder is bound
                // repeatedly.
                NotificationButton.Click -= ItemViewClickEvent;
                NotificationButton.Click += ItemViewClickEvent;

                if (hasReadObject)
                {
                    // The background is replaced only when one is configured; otherwise the
                    // layout's current background is left as it is.
                    if (DroidManager.Configuration.AppConfig.NotificationsPageConfig.ItemBackgroundDrawable != null)
                        RootLayout.Background = DroidManager.Configuration.AppConfig.NotificationsPageConfig.ItemBackgroundDrawable;
                    // Disabled rows ignore clicks and hide the forward arrow, so only rows with a
                    // linked object can start navigation.
                    NotificationButton.Enabled = true;
                    ForwardView.Visibility = ViewStates.Visible;
                }
                else
                {
                    if (DroidManager.Configuration.AppConfig.NotificationsPageConfig.ItemDisabledBackgroundDrawable != null)
                        RootLayout.Background = DroidManager.Configuration.AppConfig.NotificationsPageConfig.ItemDisabledBackgroundDrawable;
                    NotificationButton.Enabled = false;
                    ForwardView.Visibility = ViewStates.Gone;
                }

                TitleView.Text = subject;
                SummaryView.Text = message;
            }

            private void ItemViewClickEvent(object sender, EventArgs e)
            {
                NotificationSelected?.Invoke(this, Notification);
            }
        }

        /// <summary>
        /// Reports completed swipes through the Swiped event and paints a colored strip behind the
        /// row as it slides.
        /// </summary>
        private class ItemTouchHelperCallback : ItemTouchHelper.SimpleCallback
        {
            public event EventHandler Swiped;

            private Drawable BackgroundDrawable { get; set; }

            public ItemTouchHelperCallback(int dragDirs, int swipeDirs) : base(dragDirs, swipeDirs)
            {
                BackgroundDrawable = new ColorDrawable(DroidManager.Configuration.AppConfig.Color_2);
            }

            /// <summary>
            /// Returning false rejects any move.
            /// </summary>
            public override bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target)
            {
                return false;
            }

            public override void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction)
            {
                // The view holder is passed as sender so the fragment can read its notification
                // and position.
                Swiped?.Invoke(viewHolder, EventArgs.Empty);
            }

            /// <summary>
            /// Draws the strip before the default drawing so the row is painted over it.
            /// </summary>
            public override void OnChildDraw(Canvas c, RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, float dX, float dY, int actionState, bool isCurrentlyActive)
            {
                // Rows already detached from the adapter report a negative position; nothing is
                // drawn for them, not even the default drawing.
                if (viewHolder.BindingAdapterPosition < 0)
                {
                    return;
                }

                var itemView = viewHolder.ItemView;

                // A left swipe gives a negative dX, so the strip runs from the row's moving right
                // edge to its original right edge; with Right 1080 and dX -200 it spans 880 to
                // 1080.
                BackgroundDrawable.SetBounds(itemView.Right + (int)dX, itemView.Top, itemView.Right, itemView.Bottom);
                BackgroundDrawable.Draw(c);
                base.OnChildDraw(c, recyclerView, viewHolder, dX, dY, actionState, isCurrentlyActive);
            }
        }

        /// <summary>
        /// While rows animate after a removal, it fills the gap they open or close with the same
        /// color used for the swipe strip.
        /// </summary>
        private class ItemDecoration : RecyclerView.ItemDecoration
        {
            private Drawable BackgroundDrawable { get; set; }

            public ItemDecoration()
            {
                BackgroundDrawable = new ColorDrawable(DroidManager.Configuration.AppConfig.Color_2);
            }

            public override void OnDraw(Canvas c, RecyclerView parent, RecyclerView.State state)
            {
                // With no animation running there is no gap to fill, so only the default drawing
                // happens.
                if (!parent.GetItemAnimator().IsRunning)
                {
                    base.OnDraw(c, parent, state);
                    return;
                }

                View lastViewComingDown = null;
                View firstViewComingUp = null;

                int left = 0;
                int top = 0;
                int right = parent.Width;
                int bottom = 0;

                var layoutManager = parent.GetLayoutManager();
                // Scans children in layout order, keeping the last child drawn above its slot and
                // the first child drawn below its slot.
                for (int i = 0; i < layoutManager.ChildCount; i++)
                {
                    var child = layoutManager.GetChildAt(i);
                    if (child.TranslationY < 0)
                    {
                        lastViewComingDown = child;
                    }
                    else if (child.TranslationY > 0)
                    {
                        if (firstViewComingUp == null)
                        {
                            firstViewComingUp = child;
                        }
                    }
                }

                if (lastViewComingDown != null && firstViewComingUp != null)
                {
                    // With both kinds present, the strip spans from the drawn bottom of the upper
                    // moving row to the drawn top of the lower one; for example, Bottom 600 with
                    // TranslationY -100 gives top 500, and Top 700 with TranslationY 150 gives
                    // bottom 850.
                    top = lastViewComingDown.Bottom + (int)lastViewComingDown.TranslationY;
                    bottom = firstViewComingUp.Top + (int)firstViewComingUp.TranslationY;
                }
                else if (lastViewComingDown != null)
                {
                    // Only upper rows are moving: the strip covers from their drawn bottom down to
                    // their layout bottom.
                    top = lastViewComingDown.Bottom + (int)lastViewComingDown.TranslationY;
                    bottom = lastViewComingDown.Bottom;
                }
                else if (firstViewComingUp != null)
                {
                    // Only lower rows are moving: the strip covers from the first one's layout top
                    // down to where it is currently drawn.
                    top = firstViewComingUp.Top;
                    bottom = firstViewComingUp.Top + (int)firstViewComingUp.TranslationY;
                }

                // With no translated child, top and bottom stay 0 and the strip has no height.
                BackgroundDrawable.SetBounds(left, top, right, bottom);
                BackgroundDrawable.Draw(c);
                base.OnDraw(c, parent, state);
            }
        }
    }
}
