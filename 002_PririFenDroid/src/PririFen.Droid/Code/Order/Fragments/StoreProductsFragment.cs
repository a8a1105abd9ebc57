/*
 * Shows one store's catalogue as a row of family tabs above a product list, with the cart total
 * and a checkout bar underneath. The first time the view is created, it fetches ratings, families
 * and products in the background. It then builds two synthetic tabs (previous orders and
 * favorites) plus one tab per family, and works out a display price and a liked flag for each
 * product. Later view recreations reuse those lists instead of fetching again. Selecting a tab
 * swaps the RecyclerView adapter between a product list and a list of recent paid orders rebuilt
 * from transaction lines. Likes, reorders and favorite changes made on the product screen all
 * write back into the shared lists, the tab visibility flags and the current cart.
 */
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Locations;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Java.IO;
using Java.Lang;
using Unified.Droid.Extensions;
using AndroidX.AppCompat.App;
using AndroidX.Core.Content;
using AndroidX.Core.Content.Resources;
using AndroidX.Core.Widget;
using AndroidX.RecyclerView.Widget;
using FFImageLoading.Views;
using PririFen.Droid.Code.Components;
using Unified.Droid.Utils;
using RestaurantApp.Enums;
using RestaurantApp.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IxroVex;
using IxroVex.Unified;
using Color = Android.Graphics.Color;
using Uri = Android.Net.Uri;
using static Android.Gms.Common.Apis.GoogleApiClient;
using AndroidX.SwipeRefreshLayout.Widget;

namespace PririFen.Droid.Code.Order.Fragments
{
    public class StoreProductsFragment : Fragment
    {
        /// <summary>
        /// Negative IDs mark the two synthetic tabs. ApplyProducts and the favorite handlers
        /// compare FamilyID against these to choose the adapter and filter, and CreateFamilyView
        /// tags their views "F_-1" and "F_-2".
        /// </summary>
        private const long FAVORITES_FAMILY_ID = -1;
        private const long PREVIOUS_ORDERS_FAMILY_ID = -2;

        /// <summary>
        /// Each of these properties calls FindViewById on every access, so they only work once
        /// OnCreateView has produced View and only for the current view.
        /// </summary>
        private Android.Widget.LinearLayout FamiliesContainer { get => View.FindViewById<Android.Widget.LinearLayout>(Resource.Id.store_products_families_container); }
        private RecyclerView ProductsRecyclerView { get => View.FindViewById<RecyclerView>(Resource.Id.store_products_container); }
        private TextView TotalTextView { get => View.FindViewById<TextView>(Resource.Id.store_products_total); }
        private RelativeLayout CheckoutLayout { get => View.FindViewById<RelativeLayout>(Resource.Id.store_products_checkout_layout); }
        private Button CheckoutButton { get => View.FindViewById<Button>(Resource.Id.store_products_checkout_button); }

        private StoreObject Store { get; set; }

        /// <summary>
        /// Also acts as the loaded marker: OnViewCreated fetches data only while this is null and
        /// otherwise just rebuilds the tabs from it.
        /// </summary>
        private List<FamilyItem> FamilyItems { get; set; }
        /// <summary>
        /// Kept across view recreation so that ApplyFamilies can reselect the same tab instead of
        /// falling back to the first visible one.
        /// </summary>
        private FamilyItem SelectedFamilyItem { get; set; }

        /// <summary>
        /// One entry per product per family it appears in. Each entry carries its family ID, so the
        /// family tabs can filter by it and UpdateFavoriteStatus can find the exact entry.
        /// </summary>
        private List<ProductItem> ProductItems { get; set; }

        private List<PreviousOrderItem> PreviousOrderItems { get; set; }

        private RecyclerView.Adapter ProductsRecyclerViewAdapter { get; set; }

        /// <summary>
        /// The store's full product list. Past transaction lines are resolved against it by product
        /// ID, and previous orders are only built when it loaded.
        /// </summary>
        private List<SectionProductObject> AllProducts { get; set; }

        public StoreProductsFragment(StoreObject store)
        {
            Store = store;
        }

        /// <summary>
        /// Runs in three phases: a background fetch, a background build of the tab and item lists,
        /// and finally ApplyFamilies on the UI thread. A failed family fetch stops after the first
        /// phase with an error dialog instead.
        /// </summary>
        private async void LoadDataAsync()
        {
            RunOnUIThread(() =>
            {
                LoadingComponent.ToggleLoading(true);
            });

            List<SectionProductFamilyObject> families = null;
            var userRatings = new List<Rating>();

            // The delivery type chosen in OrderFragment is passed to the family query. Families
            // are kept only if published and holding at least one product.
            await Task.Run(() =>
            {
                userRatings = DroidManager.Instance.GetUserRatings();
                families = DroidManager.Instance.GetProductFamilies(Store, deliveryType: (int)OrderFragment.DeliveryType)?.
                    Where(query => query.productFamily.Published && query.Products.Count > 0).ToList();
                AllProducts = DroidManager.Instance.GetProducts(Store);
            });

            // Only a null result counts as a failure. An empty list after filtering carries on and
            // yields just the two synthetic tabs.
            if (families == null)
            {
                RunOnUIThread(() =>
                {
                    LoadingComponent.ToggleLoading(false);
                    AlertDialogError alertDialog = null;
                    // The dismiss callback closes over alertDialog, which is why it is declared as
                    // null before being assigned. Dismissing also asks for navigation back out of
                    // this screen.
                    alertDialog = new AlertDialogError(Activity, GetString(Resource.String.unavailable), GetString(Resource.String.dialog_unable_to_load_message), null, (c, e) =>
                    {
                        alertDialog.Dismiss();
                        RequestReturnNavigation();
                    });
                    alertDialog.Show();
                });
                return;
            }

            // The localized names of the two synthetic tabs are read through RunOnUIThread before
            // the second background pass uses them.
            var previousOrders = "";
            var favorites = "";
            RunOnUIThread(() =>
            {
                previousOrders = GetString(Resource.String.previous_orders);
                favorites = GetString(Resource.String.favorites);
            });

            await Task.Run(() =>
            {
                // List order is tab order: previous orders, favorites, then families as returned.
                // ApplyFamilies selects the first visible one when nothing was selected before.
                FamilyItems = new List<FamilyItem>()
                {
                    new FamilyItem
                    {
                        FamilyID = PREVIOUS_ORDERS_FAMILY_ID,
                        FamilyName = previousOrders,
                        IsVisible = true
                    },
                    new FamilyItem
                    {
                        FamilyID = FAVORITES_FAMILY_ID,
                        FamilyName = favorites,
                        IsVisible = true
                    }
                };

                ProductItems = new List<ProductItem>();
                foreach (var family in families)
                {
                    FamilyItems.Add(new FamilyItem
                    {
                        FamilyID = family.productFamily.ProductFamilyID,
                        FamilyName = family.productFamilyTranslation.Name,
                        IsVisible = true
                    });

                    foreach (var product in family.Products)
                    {
                        // The display price is the base price plus the dearest option of each menu
                        // level, with null prices counted as 0. For example, a base of 5.00 with
                        // levels [1.00, 2.50] and [0, 0.80] gives 5.00 + 2.50 + 0.80 = 8.30.
                        // DefaultIfEmpty makes a level with no options add 0 instead of throwing
                        // from Max.
                        var price = product.Price ?? 0.0m;
                        var menuLevels = product.GetMenu(product.Store.store.StoreID);
                        if (menuLevels != null)
                        {
                            foreach (var menuLevel in menuLevels)
                            {
                                price += menuLevel.Products.Select(query => query.Price ?? 0).DefaultIfEmpty().Max();
                            }
                        }

                        var productItem = new ProductItem()
                        {
                            Product = product,
                            FamilyID = family.productFamily.ProductFamilyID,
                            Price = price,
                            IsUserLiked = userRatings?.Where(query => query.ResourceId == product.product.ProductID).Any() ?? false
                        };
                        ProductItems.Add(productItem);
                    }
                }

                // The favorites tab stays in FamilyItems but is marked hidden, so
                // UpdateFavoriteStatus can show it again after a like without rebuilding the tabs.
                if (ProductItems.Count(query => query.IsUserLiked) == 0)
                {
                    FamilyItems.FirstOrDefault(query => query.FamilyID == FAVORITES_FAMILY_ID).IsVisible = false;
                }

                PreviousOrderItems = new List<PreviousOrderItem>();
                // When AllProducts is null this whole block is skipped, PreviousOrderItems stays
                // empty and the previous-orders tab keeps its visible flag.
                if (AllProducts != null)
                {
                    // Takes at most 10 paid transactions for this store. An order is kept only if
                    // at least one of its top-level lines resolves to a product.
                    var transactions = DroidManager.Instance.GetTransactionsHistory(storeID: Store.store.StoreID, statusID: (short)StateType.Paid, count: 10)?.ToList();
                    if (transactions != null)
                    {
                        foreach (var transaction in transactions)
                        {
                            var previousOrderItem = new PreviousOrderItem()
                            {
                                TransactionID = transaction.ID,
                                PreviousOrderProductItems = new List<PreviousOrderProductItem>(),
                                Total = transaction.Total
                            };
                            previousOrderItem.PreviousOrderProductItems.AddRange(LoadPreviousOrderProductItems(transaction));

                            if (previousOrderItem.PreviousOrderProductItems.Count > 0)
                            {
                                PreviousOrderItems.Add(previousOrderItem);
                            }
                        }
                    }

                    if (PreviousOrderItems.Count == 0)
                    {
                        FamilyItems.FirstOrDefault(query => query.FamilyID == PREVIOUS_ORDERS_FAMILY_ID).IsVisible = false;
                    }
                }
            });

            // ApplyFamilies posts its own UI work, and the loading indicator is turned off after
            // the tabs are applied.
            RunOnUIThread(() =>
            {
                ApplyFamilies();
                LoadingComponent.ToggleLoading(false);
            });
        }

        /// <summary>
        /// Top-level lines are those with no ParentLine. Each is matched to AllProducts by
        /// ProductId, and unknown products are skipped. Menu products go through
        /// LoadPreviousOrderProductMenuItem, whose null result drops that line. The (int) cast on
        /// Quantity drops any fractional part.
        /// </summary>
        private List<PreviousOrderProductItem> LoadPreviousOrderProductItems(Transaction transaction)
        {
            var previousOrderProductItems = new List<PreviousOrderProductItem>();

            var transactionItems = transaction.Products?.Where(query => query.ParentLine == null)?.ToList();
            if (transactionItems == null) return previousOrderProductItems;
            foreach (var transactionItem in transactionItems)
            {
                var product = AllProducts.FirstOrDefault(query => query.product.ProductID == transactionItem.ProductId);
                if (product != null)
                {
                    PreviousOrderProductItem previousOrderProductItem = null;
                    if (product.IsMenu == true)
                    {
                        previousOrderProductItem = LoadPreviousOrderProductMenuItem(transaction, product, transactionItem);
                    }
                    else
                    {
                        previousOrderProductItem = new PreviousOrderProductItem()
                        {
                            Product = product,
                            ChildItems = new List<PreviousOrderProductItem>(),
                            Quantity = (int)transactionItem.Quantity
                        };
                    }

                    if (previousOrderProductItem != null)
                    {
                        previousOrderProductItems.Add(previousOrderProductItem);
                    }
                }
            }
            return previousOrderProductItems;
        }

        /// <summary>
        /// Child lines are those whose ParentLine equals the parent's Line. The i-th child line is
        /// looked up in the i-th menu level, so child lines must follow level order. For example,
        /// levels [Drinks, Sides] with child lines [Cola, Fries] look for Cola in Drinks and Fries
        /// in Sides. If any child is missing from its level, the whole menu item returns null. Null
        /// transaction products or a null menu also return null.
        /// </summary>
        private PreviousOrderProductItem LoadPreviousOrderProductMenuItem(Transaction transaction, SectionProductObject parentProduct, TransactionItem parentTransactionItem)
        {
            var transactionItems = transaction.Products?.Where(query => query.ParentLine == parentTransactionItem.Line)?.ToList();
            if (transactionItems == null) return null;

            var menuLevels = parentProduct?.GetMenu(parentProduct.Store.store.StoreID);
            if (menuLevels == null) return null;

            var previousOrderProductItem = new PreviousOrderProductItem()
            {
                Product = parentProduct,
                ChildItems = new List<PreviousOrderProductItem>(),
                Quantity = (int)parentTransactionItem.Quantity
            };

            for (int i = 0; i < transactionItems.Count; i++)
            {
                var transactionItem = transactionItems[i];
                var product = menuLevels.ElementAtOrDefault(i)?.Products?.FirstOrDefault(query => query.product.ProductID == transactionItem.ProductId);
                if (product == null)
                {
                    return null;
                }

                PreviousOrderProductItem childPreviousOrderProductItem = null;
                if (product.IsMenu == true)
                {
                    // Nested menus recurse with their own child lines. A null nested result only
                    // omits that child (see below) rather than failing the parent.
                    childPreviousOrderProductItem = LoadPreviousOrderProductMenuItem(transaction, product, transactionItem);
                }
                else
                {
                    childPreviousOrderProductItem = new PreviousOrderProductItem()
                    {
                        Product = product,
                        ChildItems = new List<PreviousOrderProductItem>(),
                        Quantity = (int)transactionItem.Quantity
                    };
                }

                if (childPreviousOrderProductItem != null)
                {
                    previousOrderProductItem.ChildItems.Add(childPreviousOrderProductItem);
                }
            }

            return previousOrderProductItem;
        }

        /// <summary>
        /// Rebuilds the tab row from FamilyItems on every call, including after view recreation.
        /// Removal, each AddView, and the final selection and total are posted in that order, so
        /// selection runs after all tab views exist.
        /// </summary>
        private void ApplyFamilies()
        {
            RunOnUIThread(() =>
            {
                FamiliesContainer.RemoveAllViews();
            });

            foreach (var familyItem in FamilyItems)
            {
                var familyView = CreateFamilyView(familyItem);
                RunOnUIThread(() =>
                {
                    FamiliesContainer.AddView(familyView);
                });
            }

            RunOnUIThread(() =>
            {
                if (SelectedFamilyItem != null)
                {
                    // Reselects the remembered tab. Otherwise the first visible tab is chosen, and
                    // if none is visible SetSelectedFamily ignores the null.
                    SetSelectedFamily(SelectedFamilyItem);
                }
                else
                {
                    SetSelectedFamily(FamilyItems.FirstOrDefault(query => query.IsVisible));
                }
                UpdateTotal();
            });
        }

        /// <summary>
        /// The button Tag holds the boxed long FamilyID, which FamilyButtonClickEvent unboxes. The
        /// root view's "F_" + ID tag is how SetSelectedFamily and UpdateFavoriteStatus find the
        /// tab. Hidden families are still inflated, just Gone, so they can be revealed later.
        /// </summary>
        private View CreateFamilyView(FamilyItem familyItem)
        {
            var view = LayoutInflater.Inflate(Resource.Layout.StoreProductsFamilyItemTemplate, null, false);
            var button = view.FindViewById<Button>(Resource.Id.store_products_family);
            button.Text = familyItem.FamilyName;
            button.Tag = familyItem.FamilyID;
            button.Click += FamilyButtonClickEvent;

            view.Tag = "F_" + familyItem.FamilyID.ToString();

            if (!familyItem.IsVisible)
            {
                view.Visibility = ViewStates.Gone;
            }

            return view;
        }

        /// <summary>
        /// Null is ignored. The previously highlighted tab is reset to no background and the light
        /// font, then the new tab gets the white selector background and the bold font before the
        /// list is rebuilt. Both tabs must exist in FamiliesContainer, since FindViewWithTag's
        /// result is used directly.
        /// </summary>
        private void SetSelectedFamily(FamilyItem selectedFamilyItem)
        {
            if (selectedFamilyItem == null) return;

            if (SelectedFamilyItem != null)
            {
                var previousSelectedFamily = FamiliesContainer.FindViewWithTag("F_" + SelectedFamilyItem.FamilyID.ToString()).FindViewById<Button>(Resource.Id.store_products_family);
                previousSelectedFamily.Background = null;
                previousSelectedFamily.Typeface = ResourcesCompat.GetFont(Activity, Resource.Font.font_light);
            }
            SelectedFamilyItem = selectedFamilyItem;
            var newSelectedFamily = FamiliesContainer.FindViewWithTag("F_" + selectedFamilyItem.FamilyID.ToString()).FindViewById<Button>(Resource.Id.store_products_family);
            newSelectedFamily.SetBackgroundResource(Resource.Drawable.button_selector_white);
            newSelectedFamily.Typeface = ResourcesCompat.GetFont(Activity, Resource.Font.font_bold);
            ApplyProducts();
        }

        /// <summary>
        /// A fresh adapter is built for every selection. Previous orders use PreviousOrdersAdapter,
        /// favorites take liked items from every family, and any other tab filters ProductItems by
        /// its FamilyID. The fragment keeps the adapter so the like handlers can edit its list in
        /// place.
        /// </summary>
        private void ApplyProducts()
        {
            if (SelectedFamilyItem == null) return;
            if (SelectedFamilyItem.FamilyID == PREVIOUS_ORDERS_FAMILY_ID)
            {
                if (PreviousOrderItems == null) return;
                ProductsRecyclerViewAdapter = new PreviousOrdersAdapter(Activity, PreviousOrderButtonClickEvent)
                {
                    PreviousOrderItems = PreviousOrderItems
                };
            }
            else
            {
                List<ProductItem> productItems = null;
                if (SelectedFamilyItem.FamilyID == FAVORITES_FAMILY_ID)
                {
                    productItems = ProductItems?.Where(query => query.IsUserLiked)?.ToList();
                }
                else
                {
                    productItems = ProductItems?.Where(query => query.FamilyID == SelectedFamilyItem.FamilyID)?.ToList();
                }

                if (productItems == null) return;
                ProductsRecyclerViewAdapter = new ProductsAdapter(Activity, ProductButtonClickEvent, ProductLikeButtonClickEvent)
                {
                    ProductItems = productItems
                };
            }

            ProductsRecyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            ProductsRecyclerView.SetAdapter(ProductsRecyclerViewAdapter);
        }

        /// <summary>
        /// Removing before adding keeps exactly one checkout handler attached no matter how often
        /// this runs. The checkout bar shows only for a cart with a non-zero StoreId and at least
        /// one line.
        /// </summary>
        private void UpdateTotal()
        {
            TotalTextView.Text = UnifiedUtils.GetCurrencyString(DroidManager.Instance.CurrentCart?.Total);
            CheckoutButton.Click -= CheckoutButtonClickEvent;
            CheckoutButton.Click += CheckoutButtonClickEvent;

            if (DroidManager.Instance.CurrentCart != null && DroidManager.Instance.CurrentCart.StoreId != 0 && DroidManager.Instance.CurrentCart.Lines.Count > 0)
            {
                CheckoutLayout.Visibility = ViewStates.Visible;
            }
            else
            {
                CheckoutLayout.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Removes the rating when the product is currently liked, otherwise rates it 1 with empty
        /// strings, in the background. Local state and the row change only when the call reports
        /// success, so a failure leaves the heart unchanged.
        /// </summary>
        private async void LikeProductAsync(ProductItem productItem, int position)
        {
            bool success = false;
            await Task.Run(() =>
            {
                if (productItem.IsUserLiked)
                {
                    success = productItem.Product.UnrateProduct();
                }
                else
                {
                    success = productItem.Product.RateProductSimple(1, "", "");
                }
            });

            RunOnUIThread(() =>
            {
                if (success)
                {
                    UpdateFavoriteStatus(productItem, position);
                }
            });
        }

        /// <summary>
        /// The entry is matched on both family and product ID, so only the tapped entry flips, not
        /// copies of the product under other families.
        /// </summary>
        private void UpdateFavoriteStatus(ProductItem productItem, int position)
        {
            var localProductItem = ProductItems.FirstOrDefault(query => query.FamilyID == productItem.FamilyID && query.Product.product.ProductID == productItem.Product.product.ProductID);
            if (localProductItem == null) return;
            localProductItem.IsUserLiked = !localProductItem.IsUserLiked;
            if (!localProductItem.IsUserLiked && SelectedFamilyItem.FamilyID == FAVORITES_FAMILY_ID)
            {
                // The row is removed at its current index in the adapter list rather than at the
                // bound position, because earlier removals shift later rows up.
                var currentPosition = (ProductsRecyclerViewAdapter as ProductsAdapter).ProductItems.IndexOf(productItem);
                (ProductsRecyclerViewAdapter as ProductsAdapter).ProductItems.Remove(productItem);
                ProductsRecyclerViewAdapter.NotifyItemRemoved(currentPosition);
            }
            else
            {
                ProductsRecyclerViewAdapter.NotifyItemChanged(position);
            }

            // After the flip, the favorites tab is hidden when no item is liked and shown
            // otherwise. If it was hidden while selected, selection moves to the first visible
            // tab, which rebuilds the list.
            var favoritesFamilyView = FamiliesContainer.FindViewWithTag("F_" + FAVORITES_FAMILY_ID.ToString());
            var favoritesFamilyItem = FamilyItems.FirstOrDefault(query => query.FamilyID == FAVORITES_FAMILY_ID);

            if (ProductItems.Count(query => query.IsUserLiked) == 0 && favoritesFamilyView != null)
            {
                favoritesFamilyItem.IsVisible = false;
                favoritesFamilyView.Visibility = ViewStates.Gone;

                if (SelectedFamilyItem.FamilyID == FAVORITES_FAMILY_ID)
                {
                    SetSelectedFamily(FamilyItems.FirstOrDefault(query => query.IsVisible));
                }
            }
            else
            {
                favoritesFamilyItem.IsVisible = true;
                favoritesFamilyView.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Adds each top-level product with its quantity to the current cart, which
        /// PreviousOrderButtonClickEvent creates beforehand if needed. For menus, child i maps to
        /// menu level i, the same mapping used when the order was loaded.
        /// </summary>
        private void AddPreviousOrderItem(PreviousOrderItem previousOrderItem)
        {
            foreach (var previousOrderProductItem in previousOrderItem.PreviousOrderProductItems)
            {
                DroidManager.Instance.CurrentCart.Add(previousOrderProductItem.Product, previousOrderProductItem.Quantity, (string)null);
                var menuLevels = previousOrderProductItem.Product.GetMenu(previousOrderProductItem.Product.Store.store.StoreID);
                for (int i = 0; i < previousOrderProductItem.ChildItems.Count; i++)
                {
                    var childItem = previousOrderProductItem.ChildItems[i];
                    // A child becomes its own cart line only when its level offers more than one
                    // option. For example, levels [Drink with 3 options, Sauce with 1] and
                    // children [Cola, Ketchup] add Cola but not Ketchup. The recursion below still
                    // runs for every child.
                    if (menuLevels[i].Products.Count > 1)
                    {
                        DroidManager.Instance.CurrentCart.Add(childItem.Product, childItem.Quantity, (string)null);
                    }
                    AddPreviousOrderChildItem(childItem);
                }
            }
        }

        /// <summary>
        /// Applies the same more-than-one-option rule one level deeper, using the child product's
        /// own menu and recursing through every descendant.
        /// </summary>
        private void AddPreviousOrderChildItem(PreviousOrderProductItem previousOrderProductItem)
        {
            var menuLevels = previousOrderProductItem.Product.GetMenu(previousOrderProductItem.Product.Store.store.StoreID);
            for (int i = 0; i < previousOrderProductItem.ChildItems.Count; i++)
            {
                var childItem = previousOrderProductItem.ChildItems[i];
                if (menuLevels[i].Products.Count > 1)
                {
                    DroidManager.Instance.CurrentCart.Add(childItem.Product, childItem.Quantity, (string)null);
                }
                AddPreviousOrderChildItem(childItem);
            }
        }

        /// <summary>
        /// The tab's Tag is unboxed back to a long. Tapping the tab that is already selected does
        /// nothing, and this relies on SelectedFamilyItem already being set.
        /// </summary>
        private void FamilyButtonClickEvent(object sender, EventArgs e)
        {
            var button = sender as Button;
            var familyID = (long)button.Tag;
            var familyItem = FamilyItems.FirstOrDefault(query => query.FamilyID == familyID);
            if (familyItem == null || familyID == SelectedFamilyItem.FamilyID) return;
            SetSelectedFamily(familyItem);
        }

        /// <summary>
        /// The item is found by product ID in the adapter's current list, and the position captured
        /// when the row was bound is passed on for the row refresh.
        /// </summary>
        private void ProductLikeButtonClickEvent(object sender, LikeButtonTag likeButtonTag)
        {
            var productItem = (ProductsRecyclerViewAdapter as ProductsAdapter).ProductItems.FirstOrDefault(query => query.Product.product.ProductID == likeButtonTag.ProductID);
            if (productItem == null) return;
            LikeProductAsync(productItem, likeButtonTag.Position);
        }

        private void ProductButtonClickEvent(object sender, EventArgs eventArgs)
        {
            var button = sender as Button;
            var productID = (long)button.Tag;
            // Takes the first entry with that product ID, whichever family it belongs to.
            var product = ProductItems.FirstOrDefault(query => query.Product.product.ProductID == productID)?.Product;
            if (product == null) return;
            // The handler is removed and then added so the static event carries one subscription
            // from this fragment however many products are opened. OnDestroy removes it.
            ProductFragment.OnProductFavoriteStatusChanged -= ProductFragmentOnProductFavoriteStatusChangedEvent;
            ProductFragment.OnProductFavoriteStatusChanged += ProductFragmentOnProductFavoriteStatusChangedEvent;
            RequestNavigationTo(new ProductFragment(product));
        }

        private void PreviousOrderButtonClickEvent(object sender, PreviousOrderItem previousOrderItem)
        {
            // A cart for this store is created when there is none or its StoreId is 0. The order
            // is then added and the total and checkout bar are refreshed.
            if (DroidManager.Instance.CurrentCart == null || DroidManager.Instance.CurrentCart.StoreId == 0)
            {
                DroidManager.Instance.CreateCart(Store.store.StoreID);
            }
            AddPreviousOrderItem(previousOrderItem);
            UpdateTotal();
        }

        private void CheckoutButtonClickEvent(object sender, EventArgs e)
        {
            RequestNavigationTo(new StoreCheckoutFragment(Store));
        }

        /// <summary>
        /// Receives favorite changes made on the product screen. It copies the liked flag, drops an
        /// unliked item from the favorites list and updates the favorites tab flag and the
        /// remembered selection. The tab views themselves are not touched; ApplyFamilies rebuilds
        /// them from these flags when the view is recreated.
        /// </summary>
        private void ProductFragmentOnProductFavoriteStatusChangedEvent(object sender, ProductItem productItem)
        {
            var localProductItem = ProductItems.FirstOrDefault(query => query.Product.product.ProductID == productItem.Product.product.ProductID);
            if (localProductItem == null) return;
            localProductItem.IsUserLiked = productItem.IsUserLiked;
            if (!localProductItem.IsUserLiked && SelectedFamilyItem.FamilyID == FAVORITES_FAMILY_ID)
            {
                (ProductsRecyclerViewAdapter as ProductsAdapter).ProductItems.Remove(productItem);
            }

            var favoritesFamilyItem = FamilyItems.FirstOrDefault(query => query.FamilyID == FAVORITES_FAMILY_ID);
            if (!ProductItems.Any(query => query.IsUserLiked))
            {
                favoritesFamilyItem.IsVisible = false;
                if (SelectedFamilyItem.FamilyID == FAVORITES_FAMILY_ID)
                {
                    // Only the remembered tab changes here; the next ApplyFamilies call selects it
                    // and rebuilds the list.
                    SelectedFamilyItem = FamilyItems.FirstOrDefault(query => query.IsVisible);
                }
            }
            else
            {
                favoritesFamilyItem.IsVisible = true;
            }
            ProductsRecyclerViewAdapter.NotifyDataSetChanged();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.StoreProductsFragmentLayout, container, false);
            return view;
        }

        /// <summary>
        /// The header shows the store name. On first creation data is fetched; on later creations,
        /// such as returning from a product or checkout, the kept lists are reapplied without
        /// fetching again.
        /// </summary>
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            HookHeaderComponent(Store.entity.Name);
            if (FamilyItems == null)
            {
                LoadDataAsync();
            }
            else
            {
                ApplyFamilies();
            }
        }

        /// <summary>
        /// The static event would otherwise keep a delegate bound to this fragment after it is
        /// destroyed.
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();
            ProductFragment.OnProductFavoriteStatusChanged -= ProductFragmentOnProductFavoriteStatusChangedEvent;
        }

        /// <summary>
        /// IsVisible decides whether the tab's view is Gone. FamilyID is either a real family ID or
        /// one of the two negative constants.
        /// </summary>
        private class FamilyItem
        {
            public long FamilyID { get; set; }
            public string FamilyName { get; set; }
            public bool IsVisible { get; set; }
        }

        /// <summary>
        /// Price is the menu-inclusive display price worked out in LoadDataAsync, not the product's
        /// own Price.
        /// </summary>
        public class ProductItem
        {
            public SectionProductObject Product { get; set; }
            public long FamilyID { get; set; }
            public decimal Price { get; set; }
            public bool IsUserLiked { get; set; }
        }

        /// <summary>
        /// It derives from Java.Lang.Object so it can be stored in a View's Tag. Position is the
        /// adapter position at bind time.
        /// </summary>
        public class LikeButtonTag : Java.Lang.Object
        {
            public long ProductID { get; set; }
            public int Position { get; set; }
        }

        /// <summary>
        /// Binds ProductItems to product rows and forwards product and like taps to the delegates
        /// given by the fragment. The fragment may replace or edit ProductItems in place before
        /// notifying.
        /// </summary>
        private class ProductsAdapter : RecyclerView.Adapter
        {
            private event EventHandler ProductButtonClick;
            private event EventHandler<LikeButtonTag> LikeButtonClick;

            private Activity Activity { get; set; }
            public List<ProductItem> ProductItems { get; set; }

            public ProductsAdapter(Activity activity, EventHandler productButtonClick, EventHandler<LikeButtonTag> likeButtonClick)
            {
                Activity = activity;
                ProductButtonClick = productButtonClick;
                LikeButtonClick = likeButtonClick;
            }

            /// <summary>
            /// Turns a plain click into the typed like event, passing along the LikeButtonTag
            /// stored when the row was bound.
            /// </summary>
            private void LikeButtonClickEvent(object sender, EventArgs e)
            {
                var button = sender as ImageButton;
                var likeButtonTag = button.Tag as LikeButtonTag;
                LikeButtonClick?.Invoke(sender, likeButtonTag);
            }

            public override int ItemCount
            {
                get => ProductItems?.Count ?? 0;
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                var productItem = ProductItems[position];

                var productViewHolder = holder as ProductViewHolder;

                // The like button is shown only for products that have an image; rows without an
                // image hide both the image and the heart.
                var image = productItem.Product.images?.FirstOrDefault()?.ProductImagePath;
                if (!string.IsNullOrWhiteSpace(image))
                {
                    productViewHolder.ProductImageView.Visibility = ViewStates.Visible;
                    productViewHolder.ProductImageView.LoadImage(Activity, productItem.Product.images?.FirstOrDefault()?.ProductImagePath, "c_fill", true, null, null, true, Resource.Drawable.app_background);

                    productViewHolder.LikeButton.Visibility = ViewStates.Visible;
                }
                else
                {
                    productViewHolder.ProductImageView.Visibility = ViewStates.Gone;
                    productViewHolder.LikeButton.Visibility = ViewStates.Gone;
                }

                productViewHolder.LikeButton.SetImageResource(productItem.IsUserLiked ? Resource.Drawable.heart_full : Resource.Drawable.heart_empty);
                productViewHolder.LikeButton.Tag = new LikeButtonTag() { ProductID = productItem.Product.product.ProductID, Position = position };
                // Holders are reused, so each handler is removed before it is added to keep a
                // single subscription per view.
                productViewHolder.LikeButton.Click -= LikeButtonClickEvent;
                productViewHolder.LikeButton.Click += LikeButtonClickEvent;

                productViewHolder.NameTextView.Text = productItem.Product.productTranslation.Name;
                productViewHolder.PriceTextView.Text = UnifiedUtils.GetCurrencyString(productItem.Price);
                productViewHolder.PriceTextView.SetTextColor(DroidManager.Configuration.AppConfig.Color_1);

                if (!string.IsNullOrWhiteSpace(productItem.Product.productTranslation.ExtraDescription))
                {
                    productViewHolder.LevelsTextView.Text = productItem.Product.productTranslation.ExtraDescription;
                }
                else
                {
                    productViewHolder.LevelsTextView.Text = "";
                }

                // The product ID is stored as a boxed long, which ProductButtonClickEvent unboxes
                // to find the product.
                productViewHolder.ProductButton.Tag = productItem.Product.product.ProductID;
                productViewHolder.ProductButton.Click -= ProductButtonClick;
                productViewHolder.ProductButton.Click += ProductButtonClick;

                // Rows higher in the list sit higher: the value is 5 + (count - position) * 0.1
                // before GetPixels. For 10 items, position 0 gives 6.0 and position 9 gives 5.1.
                productViewHolder.ItemView.Elevation = (float)ScreenUtils.GetPixels(5 + ((ProductItems.Count - position) * 0.1));
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                var productViewHolder = new ProductViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.StoreProductsProductItemTemplate, parent, false));
                return productViewHolder;
            }
        }

        private class ProductViewHolder : RecyclerView.ViewHolder
        {
            public ImageView ProductImageView { get; set; }
            public ImageButton LikeButton { get; set; }
            public TextView NameTextView { get; set; }
            public TextView PriceTextView { get; set; }
            public TextView LevelsTextView { get; set; }
            public Button ProductButton { get; set; }

            public ProductViewHolder(View itemView) : base(itemView)
            {
                ProductImageView = itemView.FindViewById<ImageView>(Resource.Id.store_products_product_image);
                LikeButton = itemView.FindViewById<ImageButton>(Resource.Id.store_products_product_like);
                NameTextView = itemView.FindViewById<TextView>(Resource.Id.store_products_product_name);
                PriceTextView = itemView.FindViewById<TextView>(Resource.Id.store_products_product_price);
                LevelsTextView = itemView.FindViewById<TextView>(Resource.Id.store_products_product_levels);
                ProductButton = itemView.FindViewById<Button>(Resource.Id.store_products_product_button);
            }
        }

        /// <summary>
        /// One past paid order. TransactionID is what the add button's Tag carries, so the adapter
        /// can find the order on click.
        /// </summary>
        private class PreviousOrderItem
        {
            public long TransactionID { get; set; }
            public List<PreviousOrderProductItem> PreviousOrderProductItems { get; set; }
            public decimal Total { get; set; }
        }

        /// <summary>
        /// A node in the order tree. ChildItems hold menu selections in menu-level order, and plain
        /// products have an empty list.
        /// </summary>
        private class PreviousOrderProductItem
        {
            public SectionProductObject Product { get; set; }
            public List<PreviousOrderProductItem> ChildItems { get; set; }
            public int Quantity { get; set; }
        }

        /// <summary>
        /// Lists past orders as text cards, each with a total and a button that passes the whole
        /// order back to the fragment for re-adding.
        /// </summary>
        private class PreviousOrdersAdapter : RecyclerView.Adapter
        {
            private event EventHandler<PreviousOrderItem> PreviousOrderButtonClick;

            public List<PreviousOrderItem> PreviousOrderItems { get; set; }

            private Activity Activity { get; set; }

            public PreviousOrdersAdapter(Activity activity, EventHandler<PreviousOrderItem> previousOrderButtonClick)
            {
                Activity = activity;
                PreviousOrderButtonClick = previousOrderButtonClick;
            }

            /// <summary>
            /// Collects child names depth-first, one per line, with no indentation or quantities.
            /// For example, a menu with children Cola and a nested menu containing Fries gives
            /// "Cola\n" followed by that nested menu's name line and then "Fries\n".
            /// </summary>
            private string GetChildItemsText(PreviousOrderProductItem previousOrderProductItem)
            {
                var text = "";
                if (previousOrderProductItem?.ChildItems == null) return text;
                foreach (var childItem in previousOrderProductItem.ChildItems)
                {
                    text += childItem.Product.productTranslation.Name + "\n";
                    text += GetChildItemsText(childItem);
                }
                return text;
            }

            /// <summary>
            /// The button's Tag holds the TransactionID; a tap on an order no longer in the list is
            /// ignored.
            /// </summary>
            private void AddButtonClickEvent(object sender, EventArgs eventArgs)
            {
                var button = sender as Button;
                var transactionID = (long)button.Tag;
                var previousOrderItem = PreviousOrderItems.FirstOrDefault(query => query.TransactionID == transactionID);
                if (previousOrderItem == null) return;
                PreviousOrderButtonClick?.Invoke(sender, previousOrderItem);
            }

            public override int ItemCount
            {
                get => PreviousOrderItems?.Count ?? 0;
            }

            /// <summary>
            /// Each top-level product is bold with "(xN)" added when its quantity is above 1,
            /// followed by its child names in the normal font. Products are separated by a blank
            /// line.
            /// </summary>
            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                var previousOrderItem = PreviousOrderItems[position];

                var previousOrderViewHolder = holder as PreviousOrderViewHolder;

                var spannableStringBuilder = new SpannableStringBuilder();
                var fullText = "";
                for (int i = 0; i < previousOrderItem.PreviousOrderProductItems.Count; i++)
                {
                    var previousOrderProductItem = previousOrderItem.PreviousOrderProductItems[i];
                    var text = previousOrderProductItem.Product.productTranslation.Name;
                    if (previousOrderProductItem.Quantity > 1)
                    {
                        text += " (x" + previousOrderProductItem.Quantity.ToString() + ")";
                    }
                    text += "\n";
                    fullText += text;
                    // fullText mirrors the builder's content, and since it ends with text, the
                    // last occurrence is where the text just appended begins.
                    var start = fullText.LastIndexOf(text);
                    spannableStringBuilder.Append(text);
                    spannableStringBuilder.SetSpan(Utils.GetTypefaceSpan(ResourcesCompat.GetFont(Activity, Resource.Font.font_bold)), start, start + text.Length, SpanTypes.ExclusiveExclusive);

                    if (previousOrderProductItem.ChildItems != null)
                    {
                        var childItemsText = GetChildItemsText(previousOrderProductItem);
                        fullText += childItemsText;
                        spannableStringBuilder.Append(childItemsText);
                    }

                    if (i < previousOrderItem.PreviousOrderProductItems.Count - 1)
                    {
                        fullText += "\n";
                        spannableStringBuilder.Append("\n");
                    }
                }

                // Removes only the final newline left by the last product's own line or its
                // children. For example, "Burger (x2)\nCola\n" becomes "Burger (x2)\nCola".
                if (fullText.EndsWith("\n"))
                {
                    spannableStringBuilder.Delete(fullText.LastIndexOf("\n"), fullText.Length);
                }

                previousOrderViewHolder.ItemTextView.SetText(spannableStringBuilder, TextView.BufferType.Spannable);
                previousOrderViewHolder.TotalTextView.Text = UnifiedUtils.GetCurrencyString(previousOrderItem.Total);
                previousOrderViewHolder.TotalTextView.SetTextColor(DroidManager.Configuration.AppConfig.Color_1);

                // The TransactionID stored here is unboxed in AddButtonClickEvent. The click
                // handler is removed and added again because holders are reused.
                previousOrderViewHolder.AddButton.Tag = previousOrderItem.TransactionID;
                previousOrderViewHolder.AddButton.Click -= AddButtonClickEvent;
                previousOrderViewHolder.AddButton.Click += AddButtonClickEvent;

                previousOrderViewHolder.ItemView.Elevation = (float)ScreenUtils.GetPixels(5 + ((PreviousOrderItems.Count - position) * 0.1));
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                var productViewHolder = new PreviousOrderViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.StoreProductsPreviousOrderItemTemplate, parent, false));
                return productViewHolder;
            }
        }

        private class PreviousOrderViewHolder : RecyclerView.ViewHolder
        {
            public TextView ItemTextView { get; set; }
            public TextView TotalTextView { get; set; }
            public Button AddButton { get; set; }

            public PreviousOrderViewHolder(View itemView) : base(itemView)
            {
                ItemTextView = itemView.FindViewById<TextView>(Resource.Id.previous_order_item_text);
                TotalTextView = itemView.FindViewById<TextView>(Resource.Id.previous_order_item_total);
                AddButton = itemView.FindViewById<Button>(Resource.Id.previous_order_item_add_button);
            }
        }
    }
}
