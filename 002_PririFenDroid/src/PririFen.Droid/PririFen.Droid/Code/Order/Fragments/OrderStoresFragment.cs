/*
 * Shows stores as inflated cards, with a slide-in panel that filters them by brand and sorts them
 * by distance or by name. On the first view creation, a background task sorts the store list and
 * builds one filter per brand plus an "all" entry. It then renders both, posting each view change
 * through RunOnUIThread. Later view creations reuse the filter state the fragment already holds.
 * ApplySelectedFilters turns filter and sort state into visible cards, and the filter and sort
 * handlers call it after they update that state. Tapping an enabled store card opens its products,
 * after asking whether to drop a cart that belongs to another store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Animation;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.View;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.BottomSheet;
using RestaurantApp;
using RestaurantApp.Model;
using Unified.Droid.Utils;
using static Android.Views.View;
using static Android.Widget.AdapterView;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace PririFen.Droid.Code.Order.Fragments
{
    /// <summary>
    /// OrderStoresFragment.
    /// </summary>
    public class OrderStoresFragment : Fragment
    {
        /// <summary>
        /// StoresContainer.
        /// </summary>
        LinearLayout StoresContainer => View.FindViewById<LinearLayout>(Resource.Id.order_stores_container);
        /// <summary>
        /// FiltersLayout.
        /// </summary>
        LinearLayout FiltersLayout => View.FindViewById<LinearLayout>(Resource.Id.order_stores_filters_layout);
        /// <summary>
        /// FiltersCloseButton.
        /// </summary>
        ImageButton FiltersCloseButton => View.FindViewById<ImageButton>(Resource.Id.order_stores_filters_close);
        /// <summary>
        /// FiltersOutsideButton.
        /// </summary>
        Button FiltersOutsideButton => View.FindViewById<Button>(Resource.Id.order_stores_filters_outside);
        /// <summary>
        /// FiltersContainer.
        /// </summary>
        LinearLayout FiltersContainer => View.FindViewById<LinearLayout>(Resource.Id.order_stores_filters_container);
        /// <summary>
        /// SortByDistanceCheckbox.
        /// </summary>
        View SortByDistanceCheckbox => View.FindViewById<View>(Resource.Id.order_stores_sort_by_distance_checkbox);
        /// <summary>
        /// SortByDistanceButton.
        /// </summary>
        Button SortByDistanceButton => View.FindViewById<Button>(Resource.Id.order_stores_sort_by_distance_button);
        /// <summary>
        /// SortAlphabeticallyCheckbox.
        /// </summary>
        View SortAlphabeticallyCheckbox => View.FindViewById<View>(Resource.Id.order_stores_sort_alphabetically_checkbox);
        /// <summary>
        /// SortAlphabeticallyButton.
        /// </summary>
        Button SortAlphabeticallyButton => View.FindViewById<Button>(Resource.Id.order_stores_sort_alphabetically_button);


        /// <summary>
        /// Stores.
        /// </summary>
        List<StoreObject> Stores { get; set; }
        /// <summary>
        /// Filters.
        /// </summary>
        List<Filter> Filters { get; set; }
        /// <summary>
        /// SortEnum.
        /// </summary>
        enum SortEnum
        {
            /// <summary>
            /// ByDistance is the default set by the constructor; StoreSort decides both the order
            /// of the cards and which sort checkbox is drawn checked.
            /// </summary>
            ByDistance,
            Alphabetically,
        }
        /// <summary>
        /// StoreSort.
        /// </summary>
        SortEnum StoreSort { get; set; }

        /// <summary>
        /// Filter.
        /// </summary>
        class Filter
        {
            /// <summary>
            /// Tag is "B_ALL" or "B_" plus the brand ID, and it is also set as the filter row's
            /// view tag, so the click handlers reach the row's checkbox with FindViewWithTag.
            /// </summary>
            public string Tag { get; set; }
            public Brand Brand { get; set; }
            /// <summary>
            /// IsSelected mirrors the row's checkbox, and the handlers change both together.
            /// </summary>
            public bool IsSelected { get; set; }
            /// <summary>
            /// IsAll marks the single entry with no Brand that stands for every store.
            /// </summary>
            public bool IsAll { get; set; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public OrderStoresFragment(List<StoreObject> stores)
        {
            // Filters stays null until LoadFilters runs, and OnViewCreated uses that null to
            // decide whether the first full load is still needed.
            Stores = stores;
            Filters = null;
            StoreSort = SortEnum.ByDistance;
        }

        /// <summary>
        /// Load all required data asynchronously.
        /// </summary>
        async void LoadDataAsync()
        {
            RunOnUIThread(() => {
                LoadingComponent.ToggleLoading(true);
            });

            // Sorting, filter building and card inflation run on a pool thread; only the view
            // changes inside ApplyStores and ApplyFilters are posted back to the UI thread.
            await Task.Run(() => {
                switch (StoreSort)
                {
                    case SortEnum.ByDistance:
                        // The null-conditional keeps a null store list null here instead of
                        // throwing.
                        Stores = Stores?.OrderBy(query => query.Distance).ToList();
                        break;
                    case SortEnum.Alphabetically:
                        Stores = Stores?.OrderBy(query => query.entity.Name).ToList();
                        break;
                }
                // Filters must exist before ApplyData. ApplySelectedFilters and ApplyFilters both
                // return early while it is null, and CreateStoreView reads brand names from it.
                LoadFilters();
                ApplyData();
            });

            RunOnUIThread(() => {
                LoadingComponent.ToggleLoading(false);
            });
        }

        /// <summary>
        /// Load Filters object.
        /// </summary>
        void LoadFilters()
        {
            // Every filter starts selected, so the first render lists all stores. Calling this
            // again would discard any selection the user made.
            Filters = new List<Filter>
            {
                new Filter
                {
                    Tag = "B_ALL",
                    Brand = null,
                    IsSelected = true,
                    IsAll = true,
                }
            };

            // Adds one filter per brand returned by the manager. Stores whose BrandID matches none
            // of these are listed only while the "all" filter is selected.
            foreach (Brand brand in DroidManager.Instance.GetBrands())
            {
                Filters.Add(new Filter
                {
                    Tag = $"B_{brand.BrandID}",
                    Brand = brand,
                    IsSelected = true,
                    IsAll = false,
                });
            }
        }

        /// <summary>
        /// Set the data into the views.
        /// </summary>
        void ApplyData()
        {
            // Apply views
            ApplySelectedFilters();
            // Both steps read the same Filters list; the store cards are rebuilt first and the
            // panel rows second.
            ApplyFilters();
        }

        // Stores

        /// <summary>
        /// Set the data into the views.
        /// </summary>
        void ApplyStores(List<StoreObject> stores)
        {
            // A null list leaves the current cards in place rather than clearing them.
            if (stores == null)
                return;

            RunOnUIThread(() => {
                StoresContainer.RemoveAllViews();
            });

            // Elevation drops by 0.1 per card, so earlier cards sit above later ones. For 3 stores
            // the cards get 5.3, 5.2 and 5.1 before ScreenUtils.GetPixels converts them.
            double elevation = 5 + stores.Count * 0.1;
            foreach (StoreObject store in stores)
            {
                // The card is inflated on the calling thread and only attached on the UI thread.
                // The local is declared per iteration, so each posted lambda adds its own card.
                var storeView = CreateStoreView(store, elevation);
                RunOnUIThread(() => {
                    StoresContainer.AddView(storeView);
                });
                elevation -= 0.1;
            }
        }


        // Filters
        /// <summary>
        /// Set the data into the views.
        /// </summary>
        void ApplyFilters()
        {
            // Each handler is removed before it is added, so repeated calls, such as on a
            // recreated view, leave exactly one subscription.
            RunOnUIThread(() => {
                HeaderComponent.FilterButton.Click -= FilterButtonClickEvent;
                HeaderComponent.FilterButton.Click += FilterButtonClickEvent;

                // The panel is parked one screen width to the right, off-screen;
                // FilterButtonClickEvent slides it in by animating TranslationX to 0.
                FiltersLayout.TranslationX = ScreenUtils.ScreenFullWidth.Value;
                FiltersLayout.Visibility = ViewStates.Visible;

                // The outside button is a second close target and is visible only while the panel
                // is open.
                FiltersOutsideButton.Visibility = ViewStates.Gone;
                FiltersOutsideButton.Click -= FiltersCloseButtonClickEvent;
                FiltersOutsideButton.Click += FiltersCloseButtonClickEvent;
                FiltersCloseButton.Click -= FiltersCloseButtonClickEvent;
                FiltersCloseButton.Click += FiltersCloseButtonClickEvent;

                // The sort checkboxes are drawn from StoreSort, so a recreated view shows the sort
                // chosen earlier.
                SortByDistanceCheckbox.SetBackgroundResource(StoreSort == SortEnum.ByDistance ? Resource.Drawable.checkbox_white_checked : Resource.Drawable.checkbox_white);
                SortByDistanceButton.Click -= SortByDistanceButtonClickEvent;
                SortByDistanceButton.Click += SortByDistanceButtonClickEvent;

                SortAlphabeticallyCheckbox.SetBackgroundResource(StoreSort == SortEnum.Alphabetically ? Resource.Drawable.checkbox_white_checked : Resource.Drawable.checkbox_white);
                SortAlphabeticallyButton.Click -= SortAlphabeticallyButtonClickEvent;
                SortAlphabeticallyButton.Click += SortAlphabeticallyButtonClickEvent;

                FiltersContainer.RemoveAllViews();
            });

            // With no filters, the panel keeps its sort rows but lists no brand rows.
            if (Filters == null)
                return;

            for (int i = 0; i < Filters.Count; i++)
            {
                var filterView = CreateFilterView(Filters[i]);
                // Every row after the first gets a 10-unit top margin through
                // ScreenUtils.GetPixels. -2 is Android's WRAP_CONTENT for both width and height.
                if (i != 0)
                {
                    filterView.LayoutParameters = new RelativeLayout.LayoutParams(-2, -2)
                    {
                        TopMargin = (int)ScreenUtils.GetPixels(10)
                    };
                }
                RunOnUIThread(() => {
                    FiltersContainer.AddView(filterView);
                });
            }
        }


        /// <summary>
        /// Creates a new store view.
        /// </summary>
        View CreateStoreView(StoreObject store, double elevation)
        {
            // The template is inflated without a parent, so the attributes on its root layout are
            // dropped and the container's defaults apply when the card is added.
            View view = LayoutInflater.Inflate(Resource.Layout.OrderStoresStoreItemTemplate, null, false);

            TextView storeName = view.FindViewById<TextView>(Resource.Id.order_stores_store_name);
            TextView storeInfo = view.FindViewById<TextView>(Resource.Id.order_stores_store_info);
            TextView storeSchedule = view.FindViewById<TextView>(Resource.Id.order_stores_store_schedule);
            Button storeButton = view.FindViewById<Button>(Resource.Id.order_stores_store_button);

            storeName.Text = store.entity.Name;

            // The brand comes from the filters, so it is null before LoadFilters runs or when no
            // filter has the store's BrandID. The "all" filter has no Brand and never matches.
            Brand brand = Filters?.FirstOrDefault(query => query.Brand?.BrandID == store.store.BrandID)?.Brand;

            // A fixed name is used when no brand matched. The finished line reads brand, then the
            // open or unavailable text, then the distance, joined by " ~ ".
            storeInfo.Text = (brand?.Name ?? "IXNOVIA") + " ~ ";

            // StoreButtonClickEvent finds the store again through the StoreID kept on the button.
            storeButton.Tag = store.store.StoreID;
            storeButton.Click += StoreButtonClickEvent;

            if (store.isOpen)
            {
                // Store is open.
                storeInfo.Text += GetString(Resource.String.open);
                // An open store's info line uses the brand's BackgroundColor when it is set, and
                // otherwise the app's configured Color_1.
                storeInfo.SetTextColor(string.IsNullOrWhiteSpace(brand?.BackgroundColor) ? DroidManager.Configuration.AppConfig.Color_1 : Color.ParseColor(brand?.BackgroundColor));
                storeSchedule.Visibility = ViewStates.Gone;
                storeButton.Enabled = true;
            }
            else
            {
                // Store is closed.
                Color color = new Color(ContextCompat.GetColor(Context, Resource.Color.Gray));
                storeName.SetTextColor(color);
                storeInfo.Text += GetString(Resource.String.unavailable);
                storeInfo.SetTextColor(color);
                storeSchedule.Visibility = ViewStates.Visible;
                // A closed store's schedule line shows the next opening time from
                // GetNextOpenBusinessHour. If there is no next hour, the line stays visible with
                // its template text.
                StoreBusinessHour storeBusinessHour = StoreBusinessHour.GetNextOpenBusinessHour(store.StoreBusinessHour);
                // The last three characters of TimeOpen are cut, so a value such as "11:30:00"
                // shows as "11:30".
                if (storeBusinessHour != null)
                    storeSchedule.Text = GetString(Resource.String.opens_at) + " " + storeBusinessHour.TimeOpen.Substring(0, storeBusinessHour.TimeOpen.Length - 3);
                // A closed store's button is disabled, so only open stores can be tapped through.
                storeButton.Enabled = false;
            }

            // Invariant culture keeps a dot as the separator, so a distance of 2.36 prints as "2.4
            // Km" and 12 prints as "12.0 Km".
            storeInfo.Text += " ~ " + store.Distance.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture) + " Km";


            // The elevation passed in is converted to pixels, which keeps the stacking order set
            // in ApplyStores.
            view.Elevation = (float)ScreenUtils.GetPixels(elevation);


            return view;
        }
        /// <summary>
        /// CreateFilterView.
        /// </summary>
        View CreateFilterView(Filter filter)
        {
            // Builds one panel row. The "all" row and the brand rows get different click handlers,
            // and each brand row carries its BrandID on the button for
            // FilterBrandButtonClickEvent.
            View view = LayoutInflater.Inflate(Resource.Layout.OrderStoresFilterItemTemplate, null, false);

            TextView name = view.FindViewById<TextView>(Resource.Id.order_stores_filter_name);
            View checkbox = view.FindViewById<View>(Resource.Id.order_stores_filter_checkbox);
            Button button = view.FindViewById<Button>(Resource.Id.order_stores_filter_button);

            if (filter.IsAll)
            {
                name.Text = GetString(Resource.String.display_all_stores);
                button.Click += FilterBrandAllButtonClickEvent;
            }
            else
            {
                name.Text = filter.Brand.Name;
                button.Tag = filter.Brand.BrandID;
                button.Click += FilterBrandButtonClickEvent;
            }

            if (filter.IsSelected)
                checkbox.SetBackgroundResource(Resource.Drawable.checkbox_white_checked);
            else
                checkbox.SetBackgroundResource(Resource.Drawable.checkbox_white);

            // The handlers pass this tag to FindViewWithTag to reach the row's checkbox.
            view.Tag = filter.Tag;

            return view;
        }

        /// <summary>
        /// Apply Sorting.
        /// </summary>
        void ApplySelectedFilters()
        {
            // Before Filters is loaded this does nothing, and the store container stays as it was.
            if (Filters == null)
                return;

            List<StoreObject> newStores = new List<StoreObject>();
            // Filter stores
            foreach (Filter filter in Filters)
            {
                // A selected "all" filter wins over any brand selection: the whole store list is
                // used and the loop stops.
                if (filter.IsAll && filter.IsSelected)
                {
                    newStores = Stores;
                    break;
                }
                else if (!filter.IsAll && filter.IsSelected)
                {
                    // Otherwise the stores of each selected brand are appended. If no filter is
                    // selected the result is empty, and the container ends up cleared.
                    newStores.AddRange(Stores.Where(query => query.store.BrandID == filter.Brand?.BrandID));
                }
            }

            // Sort stores result
            if (StoreSort == SortEnum.ByDistance)
                newStores = newStores.OrderBy(query => query.Distance).ToList();
            else
                newStores = newStores.OrderBy(query => query.entity.Name).ToList();

            // The result is sorted just above on every call, by Distance or by entity.Name, so a
            // sort change shows without re-sorting the Stores field.
            ApplyStores(newStores);
        }


        /// <summary>
        /// Slides the panel in over 250 ms and shows the outside button so it can close the panel.
        /// </summary>
        void FilterButtonClickEvent(object sender, EventArgs e)
        {
            FiltersLayout.Animate().TranslationX(0).SetDuration(250).Start();
            FiltersOutsideButton.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Reverses the slide-in back to the off-screen position set in ApplyFilters. The outside
        /// button and the close button share this handler.
        /// </summary>
        void FiltersCloseButtonClickEvent(object sender, EventArgs e)
        {
            FiltersLayout.Animate().TranslationX(ScreenUtils.ScreenFullWidth.Value).SetDuration(250).Start();
            FiltersOutsideButton.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Tapping the sort already in use does nothing. Otherwise the checkboxes swap and the list
        /// is rebuilt in the new order.
        /// </summary>
        void SortByDistanceButtonClickEvent(object sender, EventArgs e)
        {
            if (StoreSort == SortEnum.ByDistance)
                return;

            SortAlphabeticallyCheckbox.SetBackgroundResource(Resource.Drawable.checkbox_white);

            StoreSort = SortEnum.ByDistance;
            SortByDistanceCheckbox.SetBackgroundResource(Resource.Drawable.checkbox_white_checked);

            ApplySelectedFilters();
        }

        /// <summary>
        /// Same steps as the distance handler, for ordering by name.
        /// </summary>
        void SortAlphabeticallyButtonClickEvent(object sender, EventArgs e)
        {
            if (StoreSort == SortEnum.Alphabetically)
                return;

            SortByDistanceCheckbox.SetBackgroundResource(Resource.Drawable.checkbox_white);

            StoreSort = SortEnum.Alphabetically;
            SortAlphabeticallyCheckbox.SetBackgroundResource(Resource.Drawable.checkbox_white_checked);

            ApplySelectedFilters();
        }



        /// <summary>
        /// Any brand tap clears the "all" filter and then flips that brand. For example, with
        /// everything selected, tapping one brand leaves the other brands selected, so the list
        /// shows every store except that brand's.
        /// </summary>
        void FilterBrandButtonClickEvent(object sender, EventArgs e)
        {
            Button button = (Button)sender;
            // The tag holds the BrandID set in CreateFilterView.
            var brandID = (long)button.Tag;


            Filter filter = Filters.FirstOrDefault(query => query.Brand != null && query.Brand.BrandID == brandID);
            if (filter == null)
                return;

            // Unselect "all" filter
            Filter filterAll = Filters.FirstOrDefault(query => query.IsAll);
            // LoadFilters always adds the "all" entry, so it is present whenever Filters is set.
            filterAll.IsSelected = false;
            View checkboxAll = FiltersContainer.FindViewWithTag(filterAll.Tag).FindViewById<View>(Resource.Id.order_stores_filter_checkbox);
            checkboxAll.SetBackgroundResource(Resource.Drawable.checkbox_white);

            // Change selected state
            filter.IsSelected = !filter.IsSelected;


            View checkbox = FiltersContainer.FindViewWithTag(filter.Tag).FindViewById<View>(Resource.Id.order_stores_filter_checkbox);

            if (filter.IsSelected)
                checkbox.SetBackgroundResource(Resource.Drawable.checkbox_white_checked);
            else
                checkbox.SetBackgroundResource(Resource.Drawable.checkbox_white);

            ApplySelectedFilters();
        }

        /// <summary>
        /// Toggles the "all" filter, and selecting it also rechecks every brand. Deselecting it
        /// leaves the brand selections as they were, so the list becomes the union of the selected
        /// brands.
        /// </summary>
        void FilterBrandAllButtonClickEvent(object sender, EventArgs e)
        {
            Filter filter = Filters.FirstOrDefault(query => query.IsAll);
            filter.IsSelected = !filter.IsSelected;
            View checkbox = FiltersContainer.FindViewWithTag(filter.Tag).FindViewById<View>(Resource.Id.order_stores_filter_checkbox);

            if (filter.IsSelected)
                checkbox.SetBackgroundResource(Resource.Drawable.checkbox_white_checked);
            else
                checkbox.SetBackgroundResource(Resource.Drawable.checkbox_white);

            // Check all filters
            if (filter.IsSelected)
            {
                foreach (Filter currentFilter in Filters)
                {
                    if (!currentFilter.IsAll)
                    {
                        currentFilter.IsSelected = true;
                        FiltersContainer.FindViewWithTag(currentFilter.Tag).FindViewById<View>(Resource.Id.order_stores_filter_checkbox).SetBackgroundResource(Resource.Drawable.checkbox_white_checked);
                    }
                }
            }


            ApplySelectedFilters();
        }

        /// <summary>
        /// Opens the tapped store's products. If the current cart belongs to another store (its
        /// StoreId is not 0), a warning dialog asks first. Continuing deletes that cart before
        /// navigating, and the back choice has no handler.
        /// </summary>
        void StoreButtonClickEvent(object sender, EventArgs e)
        {
            Button button = (Button)sender;
            var storeID = (long)button.Tag;

            StoreObject store = Stores.FirstOrDefault(query => query.store.StoreID == storeID);
            if (store == null)
                return;


            // Check Cart conflicts
            if(DroidManager.Instance.CurrentCart != null && DroidManager.Instance.CurrentCart.StoreId != 0 && DroidManager.Instance.CurrentCart.StoreId != store.store.StoreID)
            {
                // Declared before it is assigned so the continue callback can dismiss the same
                // dialog.
                AlertDialogMessage pendingOrdersDialog = null;
                pendingOrdersDialog = new AlertDialogMessage(Activity, GetString(Resource.String.warning), GetString(Resource.String.order_stores_dialog_pending_orders_message), DroidManager.Configuration.AppConfig.AlertConfig.WarningImageDrawable, null, GetString(Resource.String._continue), (object c, EventArgs s) =>
                {
                    pendingOrdersDialog.Dismiss();
                    DroidManager.Instance.DeleteCart(DroidManager.Instance.CurrentCart.StoreId);
                    RequestNavigationTo(new StoreProductsFragment(store));
                },
                GetString(Resource.String.back), null);
                pendingOrdersDialog.Show();
            }
            else
            {
                RequestNavigationTo(new StoreProductsFragment(store));
            }
        }

        /// <summary>
        /// The view properties above look up their views in this layout each time they are read, so
        /// they work only while the view exists.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.OrderStoresFragmentLayout, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // showFilter puts the filter button in the header, and ApplyFilters attaches its click
            // handler.
            HookHeaderComponent(GetString(Resource.String.choose_restaurant), showFilter: true);

            // The first creation loads data and builds the filters. Later creations keep the
            // earlier filter and sort choices and only rebuild the views.
            if(Filters == null)
                LoadDataAsync();
            else
                ApplyData();
        }
    }
}
