/*
 * Shows the details of one loyalty transaction passed to the constructor. OnViewCreated fills the
 * header and the summary fields at once from the transaction, then starts LoadDataAsync.
 * LoadDataAsync fetches the store's product families and products on a worker task and pairs each
 * purchased item with its catalog product. Back on the UI thread, ApplyData groups the items by
 * family and inflates one row per family heading and one row per item. The loading indicator stays
 * on from the start of the load until those rows are built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content.Resources;
using IxroVex.Unified;

namespace PririFen.Droid.Code.History.Fragments
{
    /// <summary>
    /// Fragment detail for a history transaction
    /// </summary>
    public class HistoryDetailFragment : Fragment
    {
        #region Private Properties

        /// <summary>
        /// Each of these view accessors looks the control up on View every time it is read, so they
        /// only work once OnCreateView has returned a view.
        /// </summary>
        private TextView BrandDateTextView => View.FindViewById<TextView>(Resource.Id.history_detail_brand_date);

        private TextView StoreTextView => View.FindViewById<TextView>(Resource.Id.history_detail_store);

        private TextView TotalPointsTextView => View.FindViewById<TextView>(Resource.Id.history_detail_total_points);

        private TextView DateTextView => View.FindViewById<TextView>(Resource.Id.history_detail_date);

        private LinearLayout ItemsContainer => View.FindViewById<LinearLayout>(Resource.Id.history_detail_items);

        private TextView SubtotalTextView => View.FindViewById<TextView>(Resource.Id.history_detail_subtotal);

        private RelativeLayout VoucherLayout => View.FindViewById<RelativeLayout>(Resource.Id.history_detail_voucher_layout);

        private TextView VoucherTextView => View.FindViewById<TextView>(Resource.Id.history_detail_voucher);

        private TextView PointsTextView => View.FindViewById<TextView>(Resource.Id.history_detail_points);

        private TextView TotalTextView => View.FindViewById<TextView>(Resource.Id.history_detail_total);

        private HistoryFragment.HistoryItem HistoryItem { get; set; }

        /// <summary>
        /// Both catalog lists stay null when the transaction has no Store, and the lookups below
        /// rely on null-conditional access for that case.
        /// </summary>
        private List<RestaurantApp.Model.SectionProductFamilyObject> Families { get; set; }

        private List<RestaurantApp.Model.SectionProductObject> Products { get; set; }

        /// <summary>
        /// Rebuilt on every load from the transaction's item details, and read by ApplyData on the
        /// UI thread after the worker task finishes.
        /// </summary>
        private List<DetailItem> DetailItems { get; set; }

        #endregion

        #region Public Constructor

        /// <summary>
        /// Instantiates the fragment
        /// </summary>
        public HistoryDetailFragment(HistoryFragment.HistoryItem historyItem)
        {
            HistoryItem = historyItem;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Load data
        /// </summary>
        private async void LoadDataAsync()
        {
            this.RunOnUIThread(() => LoadingComponent.ToggleLoading(true));

            // Catalog retrieval and matching run off the UI thread; only loading-indicator changes
            // and view work are posted back to it.
            await Task.Run(() =>
            {
                if (HistoryItem.Store != null)
                {
                    Families = DroidManager.Instance.GetProductFamilies(HistoryItem.Store, publishedFamiliesOnly: false);
                    Products = DroidManager.Instance.GetProducts(HistoryItem.Store, publishedFamiliesOnly: false);
                }

                DetailItems = new List<DetailItem>();

                // A null or empty item list leaves DetailItems empty, so ApplyData only clears the
                // container.
                if (HistoryItem.LoyaltyTransaction.ItemsDetails is not null && HistoryItem.LoyaltyTransaction.ItemsDetails.Any())
                {
                    foreach (var detail in HistoryItem.LoyaltyTransaction.ItemsDetails)
                    {
                        // Items are matched to the catalog by external product ID against
                        // COD_PRODUTO; an unmatched item gets a null Product and a null FamilyID.
                        var prod = Products?.FirstOrDefault(query => query.product.ProductExternalID == detail.COD_PRODUTO);

                        DetailItems.Add(new DetailItem
                        {
                            LoyaltyTransactionItemDetail = detail,
                            Product = prod,
                            FamilyID = prod?.product?.ProductFamilyID
                        });
                    }
                }
                else
                    this.RunOnUIThread(() => LoadingComponent.ToggleLoading(false));
            });

            // This runs after the awaited task, so the rows are built from the finished
            // DetailItems and the loading indicator is then turned off.
            this.RunOnUIThread(() =>
            {
                ApplyData();
                LoadingComponent.ToggleLoading(false);
            });
        }

        /// <summary>
        /// Apply data to container
        /// </summary>
        private void ApplyData()
        {
            // The container is cleared first so that loading again does not leave duplicate rows.
            ItemsContainer.RemoveAllViews();

            // Items with the same FamilyID share one heading; unmatched items all have a null key
            // and form one group.
            foreach (var detailItemGroup in DetailItems.GroupBy(query => query.FamilyID).ToList())
            {
                // The "others" label stays whenever no family matches the key or the matched
                // family has a blank translated name.
                string familyName = GetString(Resource.String.others);

                var family = Families?.FirstOrDefault(query => query.productFamily.ProductFamilyID == detailItemGroup.Key);
                if (!string.IsNullOrWhiteSpace(family?.productFamilyTranslation?.Name))
                    familyName = family.productFamilyTranslation.Name;

                ItemsContainer.AddView(CreateDetailItemView(familyName, isFamily: true));

                foreach (var detail in detailItemGroup)
                {
                    string name = detail.LoyaltyTransactionItemDetail.PRODUTO_DESC;
                    // The catalog's translated name replaces the transaction's own description
                    // only when it is not blank.
                    if (!string.IsNullOrWhiteSpace(detail.Product?.productTranslation?.Name))
                        name = detail.Product.productTranslation.Name;

                    ItemsContainer.AddView(CreateDetailItemView(name, detail.LoyaltyTransactionItemDetail.TOTAL));
                }
            }
        }

        /// <summary>
        /// Create detail items
        /// </summary>
        private View CreateDetailItemView(string name, decimal? total = null, bool isFamily = false)
        {
            // Rows are inflated with no parent; the caller adds them to ItemsContainer.
            var view = LayoutInflater.Inflate(Resource.Layout.HistoryDetailItemTemplate, null, false);
            var nameTextView = view.FindViewById<TextView>(Resource.Id.history_detail_item_name);
            var totalTextView = view.FindViewById<TextView>(Resource.Id.history_detail_item_total);

            nameTextView.Text = name;

            // Family headings use the bold font and hide the amount column; item rows use the
            // light font and show it.
            if (isFamily)
            {
                nameTextView.Typeface = ResourcesCompat.GetFont(Activity, Resource.Font.font_bold);

                totalTextView.Visibility = ViewStates.Gone;
            }
            else
            {
                nameTextView.Typeface = ResourcesCompat.GetFont(Activity, Resource.Font.font_light);

                totalTextView.Visibility = ViewStates.Visible;
                // A null total fails the lifted comparison, so null, zero and negative amounts all
                // show "-"; for example 0 gives "-" and 3.5 gives the formatted currency.
                if (total > 0)
                    totalTextView.Text = IxroVex.Unified.UnifiedUtils.GetCurrencyString(total);
                else
                    totalTextView.Text = "-";
            }

            return view;
        }

        #endregion

        #region Override Methods

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.HistoryDetailFragmentLayout, container, false);
        }

        public override void OnViewCreated(View view, Android.OS.Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // The transaction's LOJA value is the fallback when the store entity's name is blank
            // or the Store is null.
            string storeName = HistoryItem.LoyaltyTransaction.LOJA;

            if (!string.IsNullOrWhiteSpace(HistoryItem.Store?.entity?.Name))
                storeName = HistoryItem.Store.entity.Name;

            string subtitle = GetString(Resource.String.history_detail_subtitle);
            // When the subtitle resource is blank, the header shows the generic history title
            // instead of the store name and gets no subtitle.
            if (!string.IsNullOrWhiteSpace(subtitle))
            {
                // Only when IXROVEX_DELIVERY equals 1 is a second, newline-separated label added
                // to the title.
                string externalAppStr = HistoryItem.LoyaltyTransaction.IXROVEX_DELIVERY == 1 ? "\nGlovo" : "";
                HookHeaderComponent(storeName, false, false);
                if (!string.IsNullOrWhiteSpace(externalAppStr))
                {
                    HeaderComponent.SetTitle(storeName + externalAppStr);
                    SpannableString spannableStr = new SpannableString(HeaderComponent.GetTitle());
                    // The span covers exactly the appended label: for a 4-character store name and
                    // a 6-character suffix, startIndex is 4 and the span runs from 4 to 10.
                    int startIndex = HeaderComponent.GetTitle().IndexOf(externalAppStr);
                    // The configured size is read in dip units, as the second argument is true,
                    // and affects only the suffix, not the store name.
                    spannableStr.SetSpan(
                        new AbsoluteSizeSpan(DroidManager.Configuration.AppConfig.HistoryPageConfig.HeaderExternalAppTextSize, true),
                        startIndex,
                        startIndex + externalAppStr.Length,
                        SpanTypes.ExclusiveExclusive);

                    // The title is set again with the spannable so that the smaller label size
                    // shows.
                    HeaderComponent.SetTitle(spannableStr, TextView.BufferType.Spannable);
                }
                HeaderComponent.SetSubtitle(subtitle);
            }
            else
                HookHeaderComponent(GetString(Resource.String.history), false, false);

            DateTextView.Text = HistoryItem.LoyaltyTransaction.DATAHORA.ToString("dd/MM/yyyy - HH:mm");
            // These two summaries come already styled from the history item and are set as
            // spannable text to keep that styling.
            BrandDateTextView.SetText(HistoryItem.GetBrandAndDateSpannable(Activity), TextView.BufferType.Spannable);
            StoreTextView.Text = storeName;
            TotalPointsTextView.SetText(HistoryItem.GetTotalAndPointsSpannable(Activity), TextView.BufferType.Spannable);


            SubtotalTextView.Text = IxroVex.Unified.UnifiedUtils.GetCurrencyString(HistoryItem.LoyaltyTransaction.Valor_compra);
            // The voucher row only appears for a positive discount and is shown with a leading
            // minus sign.
            if (HistoryItem.LoyaltyTransaction.Desconto > 0)
            {
                VoucherLayout.Visibility = ViewStates.Visible;
                VoucherTextView.Text = "- " + IxroVex.Unified.UnifiedUtils.GetCurrencyString(HistoryItem.LoyaltyTransaction.Desconto);
            }
            else
                VoucherLayout.Visibility = ViewStates.Gone;

            PointsTextView.Text = HistoryItem.LoyaltyTransaction.Pontos.ToString();
            TotalTextView.Text = IxroVex.Unified.UnifiedUtils.GetCurrencyString(HistoryItem.LoyaltyTransaction.Valor_pago);

            // Header and summary are shown before the item list, which is filled in asynchronously
            // after this call.
            LoadDataAsync();
        }

        #endregion

        #region Private Classes

        /// <summary>
        /// Pairs one transaction item with its matched catalog product, if any, and the family key
        /// used for grouping.
        /// </summary>
        private class DetailItem
        {
            #region Public Properties

            public RestaurantApp.LoyaltyTransactionItemDetail LoyaltyTransactionItemDetail { get; set; }

            public RestaurantApp.Model.SectionProductObject Product { get; set; }

            /// <summary>
            /// Null when no product matched or it had no family; ApplyData puts these items under
            /// the "others" heading.
            /// </summary>
            public long? FamilyID { get; set; }

            #endregion
        }

        #endregion
    }
}
