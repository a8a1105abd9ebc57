/*
 * Builds a home screen that shows the user's card as a QR code, the points balance, a review
 * alert, an optional highlight banner and a horizontal news carousel that scrolls itself, and
 * sends button taps to other fragments. Each resume runs LoadDataAsync, which gathers card,
 * points, inbox, review, challenge and news data on a worker thread and then applies it on the UI
 * thread through ApplyUserProfile and ApplyNews. ApplyNews replaces the carousel adapter and
 * starts a five-second System.Timers.Timer whose ticks advance the carousel by one item and wrap
 * to the start. OnStop and the next ApplyNews stop that timer. When the stored terms version is
 * older than the current one, a dialog collects agreement and email and SMS choices, and
 * UpdateUserAsync saves the profile and card info before reloading the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using FFImageLoading.Views;
using PririFen.Droid.Code.History.Fragments;
using PririFen.Droid.Code.Components;
using PririFen.Droid.Code.Highlights.Fragments;
using PririFen.Droid.Code.Settings;
using PririFen.Droid.Code.Settings.Fragments;
using PririFen.Droid.Code.Statistics.Fragments;
using PririFen.Droid.Code.Vouchers.Fragments;
using RestaurantApp;
using RestaurantApp.Model;
using Unified.Droid.Extensions;
using Unified.Droid.Utils;
using ZXing;
using ZXing.Common;
using ZXing.Mobile;
using ZXing.Rendering;

namespace PririFen.Droid.Code.JalreMex.Fragments
{
    /// <summary>
    /// Fragment whose view properties below need the inflated view to exist, so they are usable
    /// only from OnViewCreated onward.
    /// </summary>
    public class JalreMexFragment : Fragment
    {
        #region UI Elements
        /// <summary>
        /// Each of these properties runs FindViewById again on every access instead of caching the
        /// view.
        /// </summary>
        AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout RefreshLayout => View.FindViewById<AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout>(Resource.Id.tuga_refresh);
        ImageButton QRCodeButton => View.FindViewById<ImageButton>(Resource.Id.tuga_qrcode);
        ImageButton QRCodeFixedButton => View.FindViewById<ImageButton>(Resource.Id.tuga_qrcode_fixed);
        RelativeLayout PointsLayout => View.FindViewById<RelativeLayout>(Resource.Id.tuga_resiste_points_layout);
        TextView PointsTextView => View.FindViewById<TextView>(Resource.Id.tuga_points);
        RecyclerView NewsRecyclerView => View.FindViewById<RecyclerView>(Resource.Id.tuga_resiste_news_list);
        TextView NoInternetTextView => View.FindViewById<TextView>(Resource.Id.tuga_no_internet);
        ListButton ReviewsButton => View.FindViewById<ListButton>(Resource.Id.tuga_resiste_reviews);
        ListButton NewsButton => View.FindViewById<ListButton>(Resource.Id.tuga_resiste_news);
        ListButton HistoryButton => View.FindViewById<ListButton>(Resource.Id.tuga_resiste_history);
        ListButton VouchersButton => View.FindViewById<ListButton>(Resource.Id.tuga_resiste_vouchers);
        ListButton StatsButton => View.FindViewById<ListButton>(Resource.Id.tuga_resiste_stats);
        RelativeLayout HighlightLayout => View.FindViewById<RelativeLayout>(Resource.Id.tuga_resiste_highlight_layout);
        ImageButton HighlightButton => View.FindViewById<ImageButton>(Resource.Id.tuga_resiste_highlight_button);
        #endregion

        #region News Recycler View Adapter
        /// <summary>
        /// Binds a list of Cms items to news cards and turns a tap on a card's button into a
        /// NewsButtonClick event that carries the matching Cms item.
        /// </summary>
        class NewsAdapter : RecyclerView.Adapter
        {
            #region Events
            public event EventHandler<Cms> NewsButtonClick;
            #endregion

            #region Properties
            /// <summary>
            /// News may be null; ItemCount then reports zero and OnBindViewHolder returns without
            /// binding.
            /// </summary>
            public List<Cms> News { get; set; }
            Activity Activity { get; set; }
            #endregion

            public NewsAdapter(Activity activity)
            {
                Activity = activity;
            }

            #region Events Handling
            /// <summary>
            /// Recovers the item from the id that OnBindViewHolder stored in the button Tag. A
            /// sender that is not a Button, a missing tag or an id not in News ends quietly. If two
            /// items share an id, the first one in the list is raised.
            /// </summary>
            void NewsButtonClickEvent(object sender, EventArgs e)
            {
                var senderButton = sender as Button;
                var newsID = (int?)senderButton?.Tag;
                if (!newsID.HasValue) { return; }

                var news = News?.FirstOrDefault(query => query.Id == newsID.Value);
                if (news == null) { return; }

                NewsButtonClick?.Invoke(this, news);
            }
            #endregion

            public override int ItemCount => News?.Count ?? 0;

            /// <summary>
            /// A position outside News leaves the holder unchanged.
            /// </summary>
            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                var news = News?.ElementAtOrDefault(position);
                if (news == null) { return; }
                var newsHolder = holder as NewsViewHolder;

                // Prefers the image whose Ordem is 0 and otherwise takes the lowest Ordem; e.g.
                // images with Ordem 2 and 1 give the one with 1. A missing or blank image name
                // skips loading.
                var newsImage = news.Images?.FirstOrDefault(query => query.Ordem == 0)?.Imagem
                             ?? news.Images?.OrderBy(query => query.Ordem)?.FirstOrDefault()?.Imagem;
                if (!string.IsNullOrWhiteSpace(newsImage))
                {
                    newsHolder.NewsImage.LoadImage((Android.App.Activity)Activity,
                                                   newsImage,
                                                   "c_fit",
                                                   true);
                }

                // Tag carries the id to NewsButtonClickEvent. Removing the handler before adding
                // it keeps one subscription when a recycled holder is bound again for another
                // position.
                newsHolder.NewsButton.Tag = news.Id;
                newsHolder.NewsButton.Click -= NewsButtonClickEvent;
                newsHolder.NewsButton.Click += NewsButtonClickEvent;

                // Workaround for having the recycler view with a temporary right margin
                var screenRightMargin = Convert.ToInt32(ScreenUtils.GetPixels(15));
                // Initialize as a RecyclerView.LayoutParams to be able to access the leftMargin and rightMargin properties
                var layoutParameters = newsHolder.RootLayout.LayoutParameters as RecyclerView.LayoutParams;
                // The value 15 is converted by ScreenUtils.GetPixels, and Convert.ToInt32 rounds
                // the result to the nearest integer, with halves going to the even one.
                layoutParameters.RightMargin = screenRightMargin;
                newsHolder.RootLayout.LayoutParameters = layoutParameters;
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                // attachToRoot is false because the RecyclerView attaches item views itself. The
                // parent is still passed so the template's layout parameters are built for the
                // RecyclerView, and OnBindViewHolder relies on that when it casts them to
                // RecyclerView.LayoutParams.
                return new NewsViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.JalreMexNewsItemTemplate, parent, false));
            }
        }

        /// <summary>
        /// Looks up the three item views once per holder so binding does not search the item tree
        /// again.
        /// </summary>
        class NewsViewHolder : RecyclerView.ViewHolder
        {
            public RelativeLayout RootLayout { get; set; }
            public ImageView NewsImage { get; set; }
            public Button NewsButton { get; set; }

            public NewsViewHolder(View itemView) : base(itemView)
            {
                RootLayout = itemView.FindViewById<RelativeLayout>(Resource.Id.tuga_resiste_news_item_root);
                NewsImage = itemView.FindViewById<ImageView>(Resource.Id.tuga_resiste_news_item_image);
                NewsButton = itemView.FindViewById<Button>(Resource.Id.tuga_resiste_news_item_button);
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Static, so it is shared by every instance and outlives this fragment's views. This class
        /// only ever sets it to false, when no pending reviews are found.
        /// </summary>
        public static bool DisplayEvaluationsReminder { get; set; } = true;
        /// <summary>
        /// Kept from the last ApplyUserProfile so that OnViewCreated can show the code at once when
        /// the view is rebuilt, before the next load completes.
        /// </summary>
        Bitmap QRCodeBitmap { get; set; } = null;
        List<PrizeResponse> PrizesPlates { get; set; } = null;
        NewsAdapter NewsRecyclerViewAdapter { get; set; }
        LinearLayoutManager NewsRecyclerViewLayoutManager { get; set; }
        /// <summary>
        /// Elapsed is raised on a thread-pool thread, which is why NewsTimerElapsedEvent moves its
        /// work onto the UI thread.
        /// </summary>
        System.Timers.Timer NewsTimer { get; set; }
        #endregion

        #region Lifecycle Functions
        /// <summary>
        /// async void, so callers cannot await it and get no exceptions back. Resume,
        /// pull-to-refresh and UpdateUserAsync can each start a run. All data is collected into
        /// locals on a worker thread, and views are touched only inside the later RunOnUIThread
        /// block.
        /// </summary>
        async void LoadDataAsync()
        {
            RunOnUIThread(() => { LoadingComponent.ToggleLoading(true); });

            string card = null;
            int? points = null;
            bool hasUnreadMessages = false;
            bool hasPendingReviews = false;
            bool showHighlightLayout = false;
            var news = new List<Cms>();

            await Task.Run(() =>
            {
                // User's messages
                DroidManager.Instance.AbortSavedLoyalty();
                // Drops the first four characters of the card code. A missing manager, client or
                // code leaves card null.
                card = DroidManager.Instance.LoyaltyManager?.Client?.CodCartao?.Substring(4);
                // points stays null when the manager is missing or Getpoints yields no value.
                // ApplyUserProfile reads null as the offline case and shows the no-internet text
                // in place of the points panel.
                points = DroidManager.Instance.LoyaltyManager?.Getpoints();
                hasUnreadMessages = DroidManager.Instance.GetInboxMessages().Any(query => !query.ClientHasRead);

                // Has Pending reviews
                hasPendingReviews = DroidManager.Instance.LoyaltyManager?.GetTransactionsWithItemsDetails(
                    minDate: DateTime.Now.AddDays(-7))?.Any(query => query.CanRate()) ?? false;

                // Highlight layout visibility
                var challenges = new List<LoyaltyChallenge>();
                // Challenges are fetched only when the config flag is set; otherwise the empty
                // list makes showHighlightLayout false.
                if (DroidManager.Configuration.AppConfig.JalreMexPageConfig.ShowHighlightLayout)
                {
                    challenges = DroidManager.Instance.LoyaltyManager.GetClientInviteChallenges();
                }
                // The banner is shown only if some challenge has ChallengeType 8. A null list from
                // the manager gives false.
                showHighlightLayout = challenges?.Any(query => query.ChallengeType == 8) ?? false;

                // News
                if(!showHighlightLayout && DroidManager.Configuration.AppConfig.JalreMexPageConfig.ShowNewsCarousel)
                {
                    // News is fetched only when the banner is hidden and the carousel is enabled,
                    // so the banner and the carousel never show together. A null result makes news
                    // null, which ApplyNews treats like an empty list.
                    news = DroidManager.Instance.LoyaltyManager.GetCMS(1)?.ToList();
                }
            });

            RunOnUIThread(() =>
            {
                // Pending reviews are transactions from the last seven days with CanRate true.
                // When there are none, the alert is cleared and the shared reminder flag is
                // switched off.
                if(hasPendingReviews)
                {
                    ReviewsButton.SetAlert(true);
                }
                else
                {
                    ReviewsButton.SetAlert(false);
                    JalreMexFragment.DisplayEvaluationsReminder = false;
                }

                // Marks the footer when any inbox message is still unread.
                FooterComponent.SetNotificationsPending(hasUnreadMessages);
                ApplyUserProfile(card, points);

                if (showHighlightLayout)
                {
                    HighlightLayout.Visibility = ViewStates.Visible;
                }
                else
                {
                    HighlightLayout.Visibility = ViewStates.Gone;
                }
                ApplyNews(news);

                // Ends the pull-to-refresh spinner whichever way the load started, including a
                // load started from OnResume.
                RefreshLayout.Refreshing = false;
                LoadingComponent.ToggleLoading(false);

                // Terms & Conditions need update?
                if (DroidManager.Instance.user.TermsAndConditionsVersion.GetValueOrDefault() < LegalFragment.TermsAndConditionsVersion)
                {
                    // Declared before it is constructed so that both button handlers can capture
                    // the variable. They run only after the assignment has finished.
                    AlertDialogRadio alertDialog = null;
                    // The agree handler passes TopLeftRadioButton.Checked as the email choice and
                    // BottomLeftRadioButton.Checked as the SMS choice, in the same order as the
                    // email and SMS labels given here.
                    alertDialog = new AlertDialogRadio(Activity,
                                                       GetString(Resource.String.tuga_resiste_dialog_terms_update_title),
                                                       GetString(Resource.String.tuga_resiste_dialog_terms_update_top_text),
                                                       GetString(Resource.String.tuga_resiste_dialog_terms_update_bottom_text),
                                                       GetString(Resource.String.email),
                                                       "SMS",
                                                       GetString(Resource.String.yes),
                                                       GetString(Resource.String.no),
                                                       GetString(Resource.String.yes),
                                                       GetString(Resource.String.no),
                                                       Context.GetDrawable(Resource.Drawable.check_circle),
                                                       GetString(Resource.String.agree),
                                                       new EventHandler((o, args) =>
                                                       {
                                                           alertDialog.Dismiss();
                                                           UpdateUserAsync(alertDialog.TopLeftRadioButton.Checked, alertDialog.BottomLeftRadioButton.Checked);
                                                       }),
                                                       GetString(Resource.String.tuga_resiste_dialog_terms_update_read),
                                                       new EventHandler((o, args) =>
                                                       {
                                                           alertDialog.Dismiss();
                                                           // Reading the terms changes no stored version, so
                                                           // the dialog appears again on the next load while
                                                           // the version is still older.
                                                           RequestNavigationTo(new LegalFragment(LegalFragment.ContentTypes.TermsAndConditions, false));
                                                       }));
                    alertDialog.Show();
                }
            });
        }

        /// <summary>
        /// Sizes the QR code to the measured size of whichever of the two buttons is visible. It
        /// draws the code in the configured colour over a transparent background, shows it on that
        /// button and keeps the bitmap in QRCodeBitmap.
        /// </summary>
        void ApplyUserProfile(string card, int? points)
        {
            // Card QRCode
            BarcodeWriter qrCodeWriter = new BarcodeWriter()
            {
                Format = BarcodeFormat.QR_CODE,
                Options = new EncodingOptions()
                {
                    Width = QRCodeButton.Visibility == ViewStates.Visible ? QRCodeButton.MeasuredWidth : QRCodeFixedButton.MeasuredWidth,
                    Height = QRCodeButton.Visibility == ViewStates.Visible ? QRCodeButton.MeasuredHeight : QRCodeFixedButton.MeasuredHeight,
                    Margin = DroidManager.Configuration.AppConfig.JalreMexPageConfig.QRCodeMargin,
                },
                Renderer = new BitmapRenderer()
                {
                    Foreground = DroidManager.Configuration.AppConfig.JalreMexPageConfig.QRCodeColor,
                    Background = Android.Graphics.Color.Transparent,
                },
            };
            // The card code goes through MaskCardCodeSimple with the configured prefix before it
            // is encoded.
            QRCodeBitmap = qrCodeWriter.Write(card.MaskCardCodeSimple(DroidManager.Configuration.AppConfig.JalreMexPageConfig.QRCodePerfix));

            if (QRCodeButton.Visibility == ViewStates.Visible) { QRCodeButton.SetImageBitmap(QRCodeBitmap); }
            else { QRCodeFixedButton.SetImageBitmap(QRCodeBitmap); }

            // Card Points
            if (!points.HasValue)
            {
                NoInternetTextView.Visibility = ViewStates.Visible;
                PointsLayout.Visibility = ViewStates.Gone;
            }
            else
            {
                NoInternetTextView.Visibility = ViewStates.Gone;
                PointsLayout.Visibility = ViewStates.Visible;
                // The number replaces the configured placeholder that OnViewCreated wrote.
                PointsTextView.Text = points.ToString();
            }
        }
        /// <summary>
        /// Builds a new adapter and layout manager on every call instead of updating the existing
        /// ones. The previous timer is stopped first, so only the timer created here drives
        /// scrolling.
        /// </summary>
        void ApplyNews(List<Cms> news)
        {
            // Stop timer if is running
            if (NewsTimer != null) { NewsTimer.Stop(); }

            // No news, hide news recycler view
            if (news == null || !news.Any())
            {
                // Returns with the timer stopped, so no scroll tick reaches the hidden list.
                NewsRecyclerView.Visibility = ViewStates.Gone;
                return;
            }

            // Set news recycler view
            NewsRecyclerView.Visibility = ViewStates.Visible;
            NewsRecyclerViewAdapter = new NewsAdapter(Activity)
            {
                News = news
            };
            NewsRecyclerViewAdapter.NewsButtonClick -= NewsRecyclerViewButtonClickEvent;
            NewsRecyclerViewAdapter.NewsButtonClick += NewsRecyclerViewButtonClickEvent;
            // Horizontal and not reversed, so position 0 is the leftmost card.
            NewsRecyclerViewLayoutManager = new LinearLayoutManager(Context, LinearLayoutManager.Horizontal, false);
            NewsRecyclerView.SetLayoutManager(NewsRecyclerViewLayoutManager);
            NewsRecyclerView.SetAdapter(NewsRecyclerViewAdapter);

            // Define news timer
            var span = TimeSpan.FromSeconds(5);
            // With AutoReset true, the timer fires every 5000 ms until something stops it.
            NewsTimer = new System.Timers.Timer()
            {
                AutoReset = true,
                Enabled = true,
                Interval = span.TotalMilliseconds,
            };
            NewsTimer.Elapsed -= NewsTimerElapsedEvent;
            NewsTimer.Elapsed += NewsTimerElapsedEvent;

            // Start news timer
            NewsTimer.Start();
        }

        /// <summary>
        /// Fetches the profile and card info off the UI thread and stops with an error dialog if
        /// either is missing. It then writes the current terms version and the consent choices,
        /// saves both objects, and reloads the page whether or not the save succeeded.
        /// </summary>
        async void UpdateUserAsync(bool emailChecked, bool smsChecked)
        {
            RunOnUIThread(() => { LoadingComponent.ToggleLoading(true); });

            UserProfile userProfile = null;
            LoyaltyClient loyaltyClient = null;

            await Task.Run(() =>
            {
                userProfile = DroidManager.Instance.GetUserProfile();
                loyaltyClient = DroidManager.Instance.LoyaltyManager.GetCardInfo();
            });

            // Show error and return
            if (userProfile == null || loyaltyClient == null)
            {
                RunOnUIThread(() =>
                {
                    LoadingComponent.ToggleLoading(false);
                    new AlertDialogError(Activity, GetString(Resource.String.error),
                                                   GetString(Resource.String.dialog_error_message)).Show();
                });

                return;
            }

            // Update user T&C
            userProfile.TermsAndConditionsVersion = (short)LegalFragment.TermsAndConditionsVersion.GetValueOrDefault();
            if (string.IsNullOrWhiteSpace(userProfile.Name))
            {
                // The name can be null in some loyaltys, prevent that from happening
                userProfile.Name = DroidManager.Instance.user.username;
            }

            // Update user information
            loyaltyClient.ACEITA_EMAIL_MARKETING = emailChecked;
            // Each channel's marketing and privacy flags take the same choice, and APLICAR_RGPD is
            // always set to true.
            loyaltyClient.ACEITA_EMAIL_PRIVACIDADE = emailChecked;
            loyaltyClient.ACEITA_SMS_MARKETING = smsChecked;
            loyaltyClient.ACEITA_SMS_PRIVACIDADE = smsChecked;
            loyaltyClient.APLICAR_RGPD = true;

            bool isSuccess = false;

            await Task.Run(() =>
            {
                // The returned profile replaces the local one, so a null return counts as a
                // failure in the check below.
                userProfile = DroidManager.Instance.UpdateUserProfile(userProfile);
                isSuccess = DroidManager.Instance.LoyaltyManager.UpdateCardInfo(loyaltyClient);
            });

            RunOnUIThread(() =>
            {
                LoadingComponent.ToggleLoading(false);
                // An error appears if either save failed, even when the other one succeeded.
                if (userProfile == null || !isSuccess)
                {
                    new AlertDialogError(Activity, GetString(Resource.String.error),
                                                   GetString(Resource.String.dialog_error_message)).Show();
                }
            });

            // Reload page
            LoadDataAsync();
        }
        #endregion

        #region Events Handling
        void RefreshLayoutRefreshEvent(object sender, EventArgs e)
        {
            LoadDataAsync();
        }

        void QRCodeButtonClickEvent(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The top-level news button opens the full highlights list, while a carousel card opens
        /// the details of a single item through NewsRecyclerViewButtonClickEvent.
        /// </summary>
        void NewsButtonClickEvent(object sender, EventArgs e)
        {
            RequestNavigationTo(new HighlightsFragment());
        }

        void HistoryButtonClickEvent(object sender, EventArgs e)
        {
            RequestNavigationTo(new HistoryFragment(false));
        }

        void VouchersButtonClickEvent(object sender, EventArgs e)
        {
            RequestNavigationTo(new VouchersFragment());
        }

        void StatsButtonClickEvent(object sender, EventArgs e)
        {
            RequestNavigationTo(new StatisticsFragment());
        }

        /// <summary>
        /// Opens the same HistoryFragment as the history button, with true instead of false.
        /// </summary>
        void ReviewsButtonClickEvent(object sender, EventArgs e)
        {
            RequestNavigationTo(new HistoryFragment(true));
        }

        void HighlightButtonClickEvent(object sender, EventArgs e)
        {
            RequestNavigationTo(new FriendlyOfferChallengeFragment());
        }

        void NewsRecyclerViewButtonClickEvent(object sender, Cms e)
        {
            RequestNavigationTo(new HighlightDetailsFragment(e));
        }

        /// <summary>
        /// Advances the carousel by one item. With 4 items and the last one, position 3, fully
        /// visible, newPosition becomes 4, which reaches ItemCount and wraps to 0. If no item is
        /// fully visible, the first partly visible one is used. If nothing is visible the position
        /// is -1, so the scroll goes to 0. Any exception, such as a tick that arrives after the
        /// view is gone, is ignored.
        /// </summary>
        void NewsTimerElapsedEvent(object sender, System.Timers.ElapsedEventArgs e)
        {
            RunOnUIThread(() =>
            {
                try
                {
                    int visibleItemPosition = NewsRecyclerViewLayoutManager.FindFirstCompletelyVisibleItemPosition();
                    if (visibleItemPosition < 0)
                    {
                        // There isn't any visible item completely on screen
                        visibleItemPosition = NewsRecyclerViewLayoutManager.FindFirstVisibleItemPosition();
                    }

                    var newPosition = visibleItemPosition + 1;
                    if (newPosition >= NewsRecyclerViewLayoutManager.ItemCount)
                    {
                        newPosition = 0;
                    }

                    NewsRecyclerView.SmoothScrollToPosition(newPosition);
                }
                catch (Exception) { }
            });
        }
        #endregion

        #region Override
        /// <summary>
        /// attachToRoot is false because the fragment manager adds the returned view to the
        /// container.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.JalreMexFragmentLayout, container, false);
        }

        /// <summary>
        /// Runs each time the view is built. Any bitmap from an earlier load is shown at once, the
        /// banner starts hidden, and the points show the configured placeholder until the load
        /// started by OnResume fills them in.
        /// </summary>
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Footer
            EnableFooterComponent(FooterComponent.NavigationItems.JalreMex);

            // Style and initial values
            RefreshLayout.SetColorSchemeColors(DroidManager.Configuration.AppConfig.Color_1);
            if (QRCodeBitmap != null)
            {
                if (QRCodeButton.Visibility == ViewStates.Visible) { QRCodeButton.SetImageBitmap(QRCodeBitmap); }
                else { QRCodeFixedButton.SetImageBitmap(QRCodeBitmap); }
            }
            HighlightLayout.Visibility = ViewStates.Gone;
            PointsTextView.Text = DroidManager.Configuration.AppConfig.JalreMexPageConfig.NoPointsChar;

            // Events
            RefreshLayout.Refresh -= RefreshLayoutRefreshEvent;
            // Each handler is removed before it is added, so every event ends up with at most one
            // subscription of that handler.
            RefreshLayout.Refresh += RefreshLayoutRefreshEvent;
            QRCodeButton.Click -= QRCodeButtonClickEvent;
            QRCodeButton.Click += QRCodeButtonClickEvent;
            QRCodeFixedButton.Click -= QRCodeButtonClickEvent;
            QRCodeFixedButton.Click += QRCodeButtonClickEvent;
            NewsButton.Click -= NewsButtonClickEvent;
            NewsButton.Click += NewsButtonClickEvent;
            HistoryButton.Click -= HistoryButtonClickEvent;
            HistoryButton.Click += HistoryButtonClickEvent;
            VouchersButton.Click -= VouchersButtonClickEvent;
            VouchersButton.Click += VouchersButtonClickEvent;
            StatsButton.Click -= StatsButtonClickEvent;
            StatsButton.Click += StatsButtonClickEvent;
            ReviewsButton.Click -= ReviewsButtonClickEvent;
            ReviewsButton.Click += ReviewsButtonClickEvent;
            HighlightButton.Click -= HighlightButtonClickEvent;
            HighlightButton.Click += HighlightButtonClickEvent;
        }

        public override void OnResume()
        {
            base.OnResume();

            // Reloads on every resume, which also rebuilds the carousel and restarts its timer
            // through ApplyNews.
            LoadDataAsync();
        }

        public override void OnStop()
        {
            base.OnStop();

            // Stop timer if is running
            if (NewsTimer != null) { NewsTimer.Stop(); }
        }
        #endregion
    }
}
