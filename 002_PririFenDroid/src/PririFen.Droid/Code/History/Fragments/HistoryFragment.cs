/*
 * Shows a list of loyalty transactions, either as a plain history or as a reviews list. The view
 * is set up in OnViewCreated, which either starts LoadDataAsync or reuses the cached HistoryItems.
 * LoadDataAsync fetches transactions, brands and stores off the UI thread, pairs each transaction
 * with its store and brand into a HistoryItem, then calls ApplyData on the UI thread. ApplyData
 * hands the list to HistoryAdapter, which binds each row using HistoryItem's text builders. A row
 * tap carries its position in the button's Tag back to HistoryItemButtonClickEvent, which opens a
 * review or detail fragment for that item.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using static PririFen.Droid.Code.Activity;
using RestaurantApp;
using RestaurantApp.Model;
using System.Collections.Generic;
using System.Linq;
using Tasks = System.Threading.Tasks;
using IxroVex;
using IxroVex.Unified;
using static PririFen.Droid.Code.Utils;

namespace PririFen.Droid.Code.History.Fragments
{
    public class HistoryFragment : Fragment
    {
        #region UI Elements

        /// <summary>
        /// Looked up on every access through the fragment's View, so it only works between
        /// OnCreateView and the view's destruction.
        /// </summary>
        RecyclerView ItemsRecyclerView => View.FindViewById<RecyclerView>(Resource.Id.history_items);

        #endregion

        #region Properties

        /// <summary>
        /// Static, so any code can force the next OnViewCreated of any instance to refetch instead
        /// of reusing cached items; it is cleared as soon as that reload starts.
        /// </summary>
        public static bool ShouldReload { get; set; }

        /// <summary>
        /// Chooses between review mode (filtered list, rating stars, review screen on tap) and
        /// history mode (all transactions, detail screen on tap).
        /// </summary>
        bool IsReviews { get; set; }

        List<LoyaltyTransaction> LoyaltyTransactions { get; set; }
        List<Brand> Brands { get; set; }
        List<StoreObject> Stores { get; set; }

        /// <summary>
        /// Kept on the fragment instance, so when the view is rebuilt (for example on returning
        /// from a detail screen) ApplyData can reuse it without reloading.
        /// </summary>
        List<HistoryItem> HistoryItems { get; set; }
        HistoryAdapter ItemsRecyclerViewAdapter { get; set; }

        #endregion

        #region Constructors

        public HistoryFragment(bool isReviews = false) => IsReviews = isReviews;

        #endregion

        #region Initialisation

        /// <summary>
        /// Async void, so callers cannot await it; all UI work inside is marshalled back with
        /// RunOnUIThread. Transactions are requested from a fixed start date, and a missing
        /// LoyaltyManager yields null, which leads to the error path.
        /// </summary>
        async void LoadDataAsync()
        {
            RunOnUIThread(() => LoadingComponent.ToggleLoading(true));

            await Tasks.Task.Run(() =>
            {
                LoyaltyTransactions = DroidManager.Instance.LoyaltyManager?.GetTransactionsWithItemsDetails(null, new System.DateTime(2018, 1, 1));
                Brands = DroidManager.Instance.GetBrands();
            });

            // Stores are awaited separately after the background task that loads transactions and
            // brands.
            Stores = await DroidManager.Instance.GetAllStores(true);

            // If any of the three sources failed, the loading indicator is hidden and an error
            // dialog is shown instead of an empty list.
            if (LoyaltyTransactions == null || Brands == null || Stores == null)
            {
                RunOnUIThread(() =>
                {
                    LoadingComponent.ToggleLoading(false);

                    // Declared as null first so the button lambda can refer to the dialog it
                    // belongs to; the button dismisses it and navigates back.
                    AlertDialogError alertDialog = null;
                    alertDialog = new AlertDialogError(Activity, GetString(Resource.String.unavailable), GetString(Resource.String.dialog_unable_to_load_message), null, (c, e) => {
                        alertDialog.Dismiss();

                        RequestReturnNavigation(false);
                    });
                    alertDialog.Show();
                });
                return;
            }

            // Builds the list on a background thread; HistoryItems is replaced with a new list,
            // not appended to, so a reload does not duplicate rows.
            await Tasks.Task.Run(() =>
            {
                HistoryItems = new List<HistoryItem>();

                foreach (LoyaltyTransaction loyaltyTransaction in LoyaltyTransactions)
                {
                    // In review mode, a transaction is skipped when it has no item details (null
                    // or empty) or its Pontos is zero or below. For example, a transaction with
                    // two items and Pontos of 0 is left out.
                    if (IsReviews && (!(loyaltyTransaction?.ItemsDetails?.Any() ?? false) || loyaltyTransaction.Pontos <= 0))
                    {
                        continue;
                    }

                    StoreObject store = null;
                    // The transaction's HardLock is matched against each store's StoreExternalID;
                    // a blank HardLock or no match leaves the store, and so the brand, null.
                    if (!string.IsNullOrWhiteSpace(loyaltyTransaction.HardLock))
                    {
                        store = Stores?.FirstOrDefault(query => query.store.StoreExternalID == loyaltyTransaction.HardLock);
                    }

                    // The brand is found through the matched store's BrandID and is null when
                    // there is no store or no brand with that ID.
                    HistoryItems.Add(new HistoryItem()
                    {
                        LoyaltyTransaction = loyaltyTransaction,
                        Store = store,
                        Brand = store != null ? Brands.FirstOrDefault(query => query.BrandID == store.store.BrandID) : null
                    });
                }

            });

            RunOnUIThread(() =>
            {
                ApplyData();
                LoadingComponent.ToggleLoading(false);
            });
        }

        /// <summary>
        /// Creates a new adapter each time and points it at the current HistoryItems; this is also
        /// how a recreated view is refilled from the cache.
        /// </summary>
        void ApplyData()
        {
            ItemsRecyclerViewAdapter = new HistoryAdapter(Activity, HistoryItemButtonClickEvent, IsReviews)
            {
                HistoryItems = HistoryItems
            };
            ItemsRecyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            ItemsRecyclerView.SetAdapter(ItemsRecyclerViewAdapter);
        }

        #endregion

        #region ClickEvents

        /// <summary>
        /// The Tag holds the row position set in OnBindViewHolder; the cast unboxes it to an int,
        /// and the value indexes the same HistoryItems list the adapter shows.
        /// </summary>
        void HistoryItemButtonClickEvent(object sender, System.EventArgs e)
        {
            Java.Lang.Object tag = (sender as Button)?.Tag;
            int? position = tag != null ? (int)tag : (int?)null;
            if (position == null)
            {
                return;
            }

            if (IsReviews)
            {
                RequestNavigationTo(new HistoryReviewFragment(HistoryItems[position.Value]), null, true, TransitionAnimation.SlideRight);
            }
            else
            {
                RequestNavigationTo(new HistoryDetailFragment(HistoryItems[position.Value]), null, true, TransitionAnimation.SlideRight);
            }
        }

        #endregion

        #region LifeCycle



        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => inflater.Inflate(Resource.Layout.HistoryFragmentLayout, container, false);

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            HookHeaderComponent(GetString(IsReviews ? Resource.String.reviews : Resource.String.history));

            HeaderComponent.SetMessage(GetString(IsReviews ? Resource.String.history_reviews_header_message : Resource.String.history_history_header_message));

            // Loads on the first view creation or when ShouldReload was set; otherwise the cached
            // items are shown straight away.
            if (HistoryItems == null || ShouldReload)
            {
                ShouldReload = false;

                LoadDataAsync();
            }
            else
            {
                ApplyData();
            }
        }

        #endregion

        #region History Item

        /// <summary>
        /// One list row: a transaction plus the store and brand matched to it, with helpers that
        /// build the row's formatted text.
        /// </summary>
        public class HistoryItem
        {
            public LoyaltyTransaction LoyaltyTransaction { get; set; }
            public StoreObject Store { get; set; }
            public Brand Brand { get; set; }
            public InboxMessage InboxMessage { get; set; }

            /// <summary>
            /// Fills the history_brand_date_text template with brand name as {0}, date as {1} and
            /// time as {2}. The out values let GetBrandAndDateSpannable find and colour each part.
            /// </summary>
            public string GetBrandAndDateString(Context context, out string brandName, out string date, out string time, out string externalApp)
            {
                string brandAndDateString = context.GetString(Resource.String.history_brand_date_text);
                brandName = "";
                // The brand name is only set when the template uses {0}; otherwise it stays empty,
                // which tells GetBrandAndDateSpannable to skip the brand highlight.
                if (brandAndDateString.Contains("{0}"))
                {
                    // A fixed fallback name is used when there is no brand or its name is blank.
                    brandName = "IXNOVIA";
                    if (!string.IsNullOrWhiteSpace(Brand?.Name))
                    {
                        brandName = Brand.Name;
                    }
                }
                // Two-digit day/month/year and 24-hour time; a transaction at 9:05 pm gives time
                // "21:05".
                date = LoyaltyTransaction.DATAHORA.ToString("dd/MM/yy");
                time = LoyaltyTransaction.DATAHORA.ToString("HH:mm");

                brandAndDateString = string.Format(brandAndDateString, brandName, date, time);

                // Only a delivery flag of exactly 1 sets the external app name; otherwise it is
                // empty and no suffix is added.
                externalApp = LoyaltyTransaction.IXROVEX_DELIVERY.GetValueOrDefault() == 1 ? "Glovo" : "";
                if (!string.IsNullOrWhiteSpace(externalApp))
                {
                    brandAndDateString += string.Format(context.GetString(Resource.String.history_external_app_text), externalApp);
                }

                return brandAndDateString;
            }

            /// <summary>
            /// Colours the brand name, date, time and any external app name in Color_1. Each part
            /// is found with IndexOf, so the first occurrence in the text is the one coloured.
            /// </summary>
            public SpannableString GetBrandAndDateSpannable(Context context)
            {
                string brandAndDateString = GetBrandAndDateString(context, out string brandName, out string date, out string time, out string externalApp);

                SpannableString spannableString = new SpannableString(brandAndDateString);
                if (!string.IsNullOrWhiteSpace(brandName))
                {
                    int brandNameIndex = brandAndDateString.IndexOf(brandName);
                    spannableString.SetSpan(new ForegroundColorSpan(DroidManager.Configuration.AppConfig.Color_1), brandNameIndex, brandNameIndex + brandName.Length, SpanTypes.ExclusiveExclusive);
                }
                int dateIndex = brandAndDateString.IndexOf(date);
                spannableString.SetSpan(new ForegroundColorSpan(DroidManager.Configuration.AppConfig.Color_1), dateIndex, dateIndex + date.Length, SpanTypes.ExclusiveExclusive);
                int timeIndex = brandAndDateString.IndexOf(time);
                spannableString.SetSpan(new ForegroundColorSpan(DroidManager.Configuration.AppConfig.Color_1), timeIndex, timeIndex + time.Length, SpanTypes.ExclusiveExclusive);

                if (!string.IsNullOrWhiteSpace(externalApp))
                {
                    int index = brandAndDateString.IndexOf(externalApp);
                    spannableString.SetSpan(new ForegroundColorSpan(DroidManager.Configuration.AppConfig.Color_1), index, index + externalApp.Length, SpanTypes.ExclusiveExclusive);
                }

                return spannableString;
            }

            /// <summary>
            /// Returns the points text and, through points, the number to highlight. Redeemed
            /// vouchers show only the voucher text with no number. Redeemed points show the
            /// free-menu text. Otherwise the transaction's Pontos is shown.
            /// </summary>
            public string GetPointsString(Context context, out int? points)
            {
                points = null;
                string pointsString;
                if (LoyaltyTransaction.Vales_resgatados > 0)
                {
                    pointsString = context.GetString(Resource.String.voucher);
                }
                else if (LoyaltyTransaction.Pontos_resgatados > 0)
                {
                    pointsString = context.GetString(Resource.String.history_free_menu);
                    // Redeemed points divided by 10, minus earned points. For example, 100
                    // redeemed and 15 earned gives 10 - 15 = -5, so the text becomes free menu +
                    // points 5. With 5 earned it gives 5, which is not negative, so points is
                    // reset to null and only the free-menu text is shown.
                    points = (LoyaltyTransaction.Pontos_resgatados / 10) - LoyaltyTransaction.Pontos;
                    if (points < 0)
                    {
                        points = System.Math.Abs((int)points);
                        pointsString += " + " + context.GetString(Resource.String.points) + " " + points;
                    }
                    else
                    {
                        points = null;
                    }
                }
                else
                {
                    points = LoyaltyTransaction.Pontos;
                    pointsString = context.GetString(Resource.String.points) + " " + points;
                }

                return pointsString;
            }

            /// <summary>
            /// Formats history_total_points_text with the paid amount as a currency string and the
            /// points text. The currency string is returned through total.
            /// </summary>
            public string GetTotalAndPointsString(Context context, out string total, out int? points)
            {
                string pointsString = GetPointsString(context, out points);
                total = UnifiedUtils.GetCurrencyString(LoyaltyTransaction.Valor_pago);

                return string.Format(context.GetString(Resource.String.history_total_points_text), total, pointsString);
            }

            public SpannableString GetTotalAndPointsSpannable(Context context)
            {
                // The variable named pointsString receives the out total, so the first span
                // colours the currency amount, not the points text.
                string totalAndPointsString = GetTotalAndPointsString(context, out string pointsString, out int? points);

                int pointsStringIndex = totalAndPointsString.IndexOf(pointsString);

                SpannableString spannableString = new SpannableString(totalAndPointsString);
                spannableString.SetSpan(new ForegroundColorSpan(DroidManager.Configuration.AppConfig.Color_1), pointsStringIndex, pointsStringIndex + pointsString.Length, SpanTypes.ExclusiveExclusive);

                if (points != null)
                {
                    string val = points.ToString();
                    // LastIndexOf searches from the end of the text, where GetPointsString places
                    // the number after its label.
                    int valIndex = totalAndPointsString.LastIndexOf(val);
                    spannableString.SetSpan(new ForegroundColorSpan(DroidManager.Configuration.AppConfig.Color_1), valIndex, valIndex + val.Length, SpanTypes.ExclusiveExclusive);
                }

                return spannableString;
            }
        }

        #endregion

        #region Adapter

        /// <summary>
        /// Binds HistoryItems to rows built from HistoryItemTemplate. Every row's button is wired
        /// to the single handler passed in by the fragment.
        /// </summary>
        class HistoryAdapter : RecyclerView.Adapter
        {
            public List<HistoryItem> HistoryItems { get; set; }

            Android.App.Activity Activity { get; set; }
            bool IsReviews { get; set; }

            /// <summary>
            /// Padding of 25 converted by ScreenUtils.GetPixels, applied only when a background
            /// drawable from the configuration replaces the plain colour.
            /// </summary>
            readonly int Padding = (int)Unified.Droid.Utils.ScreenUtils.GetPixels(25);

            public HistoryAdapter(Android.App.Activity activity, System.EventHandler historyItemButtonClick, bool isReviews)
            {
                Activity = activity;
                IsReviews = isReviews;
                HistoryItemButtonClick = historyItemButtonClick;
            }

            /// <summary>
            /// A null list shows zero rows rather than failing.
            /// </summary>
            public override int ItemCount => HistoryItems?.Count ?? 0;

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                HistoryItem item = HistoryItems[position];

                HistoryViewHolder viewHolder = holder as HistoryViewHolder;

                // The transaction's own store text is the default, replaced by the matched store
                // entity's name when that is not blank.
                string storeName = item.LoyaltyTransaction.LOJA;
                if (!string.IsNullOrWhiteSpace(item.Store?.entity?.Name))
                {
                    storeName = item.Store.entity.Name;
                }
                viewHolder.StoreTextView.Text = storeName;

                viewHolder.BrandDateTextView.SetText(item.GetBrandAndDateSpannable(Activity), TextView.BufferType.Spannable);
                viewHolder.TotalPointsTextView.SetText(item.GetTotalAndPointsSpannable(Activity), TextView.BufferType.Spannable);

                if (IsReviews)
                {
                    // Made visible first on every bind because rows are recycled and may still
                    // carry the Gone state from a previous item.
                    viewHolder.RatingContainerLayout.Visibility = ViewStates.Visible;
                    // Rateable rows are enabled and show the forward arrow. Other rows are
                    // disabled and the arrow is made Invisible, so it still takes up its space.
                    if (item.LoyaltyTransaction.CanRate())
                    {
                        viewHolder.HistoryItemButton.Enabled = true;
                        viewHolder.ArrowFoward.Visibility = ViewStates.Visible;
                        if (DroidManager.Configuration.AppConfig.HistoryPageConfig.ItemBackgroundDrawable != null)
                        {
                            viewHolder.RootLayout.Background = DroidManager.Configuration.AppConfig.HistoryPageConfig.ItemBackgroundDrawable;
                            viewHolder.ItemLayout.SetPadding(Padding, Padding, Padding, Padding);
                        }
                        else
                        {
                            viewHolder.RootLayout.SetBackgroundColor(DroidManager.Configuration.AppConfig.Color_2);
                        }
                        // For a rateable row, unrated items (rating 0) hide the stars only when
                        // the configuration turns off ShowRatingOnUnratedItem. For a row that
                        // cannot be rated, rating 0 always hides them.
                        if (!DroidManager.Configuration.AppConfig.HistoryPageConfig.ShowRatingOnUnratedItem && item.LoyaltyTransaction.Classificacao == 0)
                        {
                            viewHolder.RatingContainerLayout.Visibility = ViewStates.Gone;
                        }
                    }
                    else
                    {
                        viewHolder.HistoryItemButton.Enabled = false;
                        viewHolder.ArrowFoward.Visibility = ViewStates.Invisible;
                        if (DroidManager.Configuration.AppConfig.HistoryPageConfig.ItemDisabledBackgroundDrawable != null)
                        {
                            viewHolder.RootLayout.Background = DroidManager.Configuration.AppConfig.HistoryPageConfig.ItemDisabledBackgroundDrawable;
                            viewHolder.ItemLayout.SetPadding(Padding, Padding, Padding, Padding);
                        }
                        else
                        {
                            viewHolder.RootLayout.SetBackgroundColor(DroidManager.Configuration.AppConfig.Color_2);
                        }
                        if (item.LoyaltyTransaction.Classificacao == 0)
                        {
                            viewHolder.RatingContainerLayout.Visibility = ViewStates.Gone;
                        }
                    }

                    // A rating above 4 tints the filled stars with YellowColor, otherwise with
                    // Color_1.
                    Color ratingColor = item.LoyaltyTransaction.Classificacao > 4 ? YellowColor : DroidManager.Configuration.AppConfig.Color_1;
                    int rating;
                    // Each child of RatingLayout is treated as a star and filled when its index is
                    // below the rating. With a rating of 3 and five stars, stars 0 to 2 are on and
                    // 3 to 4 are off; tints apply only when ApplyRatingStarTint is set.
                    for (rating = 0; rating < viewHolder.RatingLayout.ChildCount; rating++)
                    {
                        ImageView star = viewHolder.RatingLayout.GetChildAt(rating) as ImageView;
                        if (rating < item.LoyaltyTransaction.Classificacao)
                        {
                            star.SetImageResource(Resource.Drawable.rating_star_on);
                            if (DroidManager.Configuration.AppConfig.HistoryPageConfig.ApplyRatingStarTint)
                            {
                                star.ImageTintList = ColorStateList.ValueOf(ratingColor);
                            }
                        }
                        else
                        {
                            star.SetImageResource(Resource.Drawable.rating_star_off);
                            if (DroidManager.Configuration.AppConfig.HistoryPageConfig.ApplyRatingStarTint)
                            {
                                star.ImageTintList = ColorStateList.ValueOf(LightGrayColor);
                            }
                        }
                    }
                }
                else
                {
                    viewHolder.RatingContainerLayout.Visibility = ViewStates.Gone;
                }

                // The position is stored so the shared click handler knows which item was tapped.
                viewHolder.HistoryItemButton.Tag = position;
                // Removing before adding keeps a recycled button from collecting the same handler
                // more than once and firing it several times per tap.
                viewHolder.HistoryItemButton.Click -= HistoryItemButtonClick;
                viewHolder.HistoryItemButton.Click += HistoryItemButtonClick;

                // Elevation grows toward the top of the list. With ItemElevation 4 and 10 items,
                // position 0 gets 4 + 1.0 = 5 and position 9 gets 4.1, each converted by
                // GetPixels, so earlier rows sit above later ones.
                if (DroidManager.Configuration.AppConfig.HistoryPageConfig.ItemElevation > 0)
                {
                    viewHolder.RootLayout.Elevation = (float)Unified.Droid.Utils.ScreenUtils.GetPixels(DroidManager.Configuration.AppConfig.HistoryPageConfig.ItemElevation + ((HistoryItems.Count - position) * .1));
                }
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType) => new HistoryViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.HistoryItemTemplate, parent, false));

            /// <summary>
            /// Set once in the constructor from the fragment's handler and attached to each bound
            /// row's button.
            /// </summary>
            event System.EventHandler HistoryItemButtonClick;
        }

        /// <summary>
        /// Holds the row's views, looked up once when the row is inflated so that binding does not
        /// search the layout again.
        /// </summary>
        class HistoryViewHolder : RecyclerView.ViewHolder
        {
            public RelativeLayout RootLayout { get; set; }
            public ViewGroup ItemLayout { get; set; }
            public TextView BrandDateTextView { get; set; }
            public TextView StoreTextView { get; set; }
            public TextView TotalPointsTextView { get; set; }
            public LinearLayout RatingContainerLayout { get; set; }
            public LinearLayout RatingLayout { get; set; }
            public ImageView ArrowFoward { get; set; }
            public Button HistoryItemButton { get; set; }

            public HistoryViewHolder(View itemView) : base(itemView)
            {
                RootLayout = itemView.FindViewById<RelativeLayout>(Resource.Id.history_item_root);
                ItemLayout = itemView.FindViewById<ViewGroup>(Resource.Id.history_item_layout);
                BrandDateTextView = itemView.FindViewById<TextView>(Resource.Id.transaction_brand_date);
                StoreTextView = itemView.FindViewById<TextView>(Resource.Id.transaction_store);
                TotalPointsTextView = itemView.FindViewById<TextView>(Resource.Id.transaction_total_points);
                RatingContainerLayout = itemView.FindViewById<LinearLayout>(Resource.Id.transaction_rating_container);
                RatingLayout = itemView.FindViewById<LinearLayout>(Resource.Id.transaction_rating);
                ArrowFoward = itemView.FindViewById<ImageView>(Resource.Id.transaction_forward);
                HistoryItemButton = itemView.FindViewById<Button>(Resource.Id.history_item_button);
            }
        }

        #endregion
    }
}
