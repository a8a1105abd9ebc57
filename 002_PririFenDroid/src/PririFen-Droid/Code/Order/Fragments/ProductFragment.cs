/*
 * Shows one product for configuration: the user picks required menu choices, ingredient
 * customisations and suggested extras, sets a quantity, and adds the result to the current cart or
 * replaces an existing cart line. When the view is created without a loaded option tree,
 * LoadDataAsync reads the like status and builds a tree of ProductLevel and ProductOption objects
 * on background tasks. ApplyData then renders level headers, option rows and a quantity row into
 * LevelsContainer through RunOnUIThread. Option taps change IsSelected flags in that tree and
 * repaint single rows, which are found by string tags. UpdateTotal walks the same tree to price
 * the selection and to decide whether the add area is shown, and AddButtonClickEvent turns the
 * tree into cart lines.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;

using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Content;
using Android.Util;
using Android.Text;
using Android.Content.PM;
using Android.Animation;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text.Style;
using Android;
using Android.Hardware;

using RestaurantApp;
using RestaurantApp.Model;
using Java.Security;
using FFImageLoading.Work;
using static PririFen.Droid.Code.Activity;
using Unified.Droid.Utils;
using Unified.Droid.Extensions;

namespace PririFen.Droid.Code.Order.Fragments
{
    public class ProductFragment : Fragment
    {
        /// <summary>
        /// Tag of the customisation level; SetCartItemProducts, AddProductTop, AddProduct and
        /// AddSuggestionProducts find or exclude the ingredients level by comparing level tags
        /// against this value.
        /// </summary>
        private const string INGREDIENTS_LEVEL_TAG = "IL_INGREDIENTS";
        /// <summary>
        /// Static event, so every listener receives notifications from every ProductFragment
        /// instance; it is raised only from BackPressedEvent with the final like state.
        /// </summary>
        public static event EventHandler<StoreProductsFragment.ProductItem> OnProductFavoriteStatusChanged;

        /// <summary>
        /// Unlike the properties below, this is a field because the quantity row is inflated at run
        /// time by ApplyQuantityView, which points it at the newest row; it stays null until that
        /// method has run.
        /// </summary>
        protected Android.Widget.TextView QuantityTextView;

        /// <summary>
        /// Each of these view properties runs FindViewById on every access, so they are only usable
        /// once OnCreateView has returned the fragment's root view.
        /// </summary>
        protected Android.Widget.ImageView ImageView
        {
            get
            {
                return View.FindViewById<Android.Widget.ImageView>(Resource.Id.product_image);
            }
        }
        protected Android.Widget.ImageButton BackButton
        {
            get
            {
                return View.FindViewById<Android.Widget.ImageButton>(Resource.Id.product_back);
            }
        }
        protected Android.Widget.ImageButton LikeButton
        {
            get
            {
                return View.FindViewById<Android.Widget.ImageButton>(Resource.Id.product_like);
            }
        }
        protected Android.Widget.TextView NameTextView
        {
            get
            {
                return View.FindViewById<Android.Widget.TextView>(Resource.Id.product_name);
            }
        }
        protected Android.Widget.TextView DescriptionTextView
        {
            get
            {
                return View.FindViewById<Android.Widget.TextView>(Resource.Id.product_description);
            }
        }
        protected Android.Widget.Button NutritionalInfoButton
        {
            get
            {
                return View.FindViewById<Android.Widget.Button>(Resource.Id.product_nutritional_info);
            }
        }
        protected Android.Widget.LinearLayout LevelsContainer
        {
            get
            {
                return View.FindViewById<Android.Widget.LinearLayout>(Resource.Id.product_levels_container);
            }
        }
        protected Android.Widget.TextView TotalTextView
        {
            get
            {
                return View.FindViewById<Android.Widget.TextView>(Resource.Id.product_total);
            }
        }
        protected Android.Widget.RelativeLayout AddLayout
        {
            get
            {
                return View.FindViewById<Android.Widget.RelativeLayout>(Resource.Id.product_add_layout);
            }
        }
        protected Android.Widget.TextView AddTextView
        {
            get
            {
                return View.FindViewById<Android.Widget.TextView>(Resource.Id.product_add_text);
            }
        }
        protected Android.Views.View AddSeparatorView
        {
            get
            {
                return View.FindViewById<Android.Views.View>(Resource.Id.product_add_separator);
            }
        }
        protected Android.Widget.Button AddButton
        {
            get
            {
                return View.FindViewById<Android.Widget.Button>(Resource.Id.product_add_button);
            }
        }

        /// <summary>
        /// Set in both constructors from DroidManager.GetInstance and used for ratings, product and
        /// family lookups, and all cart operations.
        /// </summary>
        protected IxroVex.IxroVexManager Manager;
        
        /// <summary>
        /// Null when a new product is opened; set when an existing cart line is edited, which makes
        /// LoadDataAsync restore that line's selections instead of adding suggestions, and makes
        /// AddButtonClickEvent remove the old line before adding again.
        /// </summary>
        protected RestaurantApp.CartItem CartItem;
        protected RestaurantApp.Model.SectionProductObject Product;
        /// <summary>
        /// Root of the option tree; it stays null until LoadDataAsync fills it, and OnViewCreated
        /// uses that null to choose between loading and simply re-rendering an already built tree.
        /// </summary>
        protected List<ProductLevel> Levels;
        protected decimal Total;
        /// <summary>
        /// Starts at 1 for a new product or at the cart line quantity when editing; the decrease
        /// handler never lets it drop below 1.
        /// </summary>
        protected int Quantity;
        protected bool IsUserLiked;

        #region Public Classes

        /// <summary>
        /// One group of choices. A level with IsOptional false behaves as a single choice shown
        /// with radio icons, an optional one as a multi-choice shown with checkboxes; IsVisible
        /// false keeps a level out of the rendered list.
        /// </summary>
        public class ProductLevel
        {
            public string Tag;
            public string Name;
            public bool IsOptional;
            public List<ProductOption> Options;
            public bool IsVisible;
        }
        /// <summary>
        /// OptionLevels holds the nested levels of a menu or suggestion option; ingredient options
        /// leave it null, which is why GetProductTotal checks it before recursing.
        /// </summary>
        public class ProductOption
        {
            public OptionButtonTag Tag;
            public bool IsSelected;
            public SectionProductObject Product;
            public List<ProductLevel> OptionLevels;
        }
        /// <summary>
        /// Derives from Java.Lang.Object so it can be stored in an Android View.Tag and cast back
        /// in MenuLevelProductButtonClickEvent.
        /// </summary>
        public class OptionButtonTag : Java.Lang.Object
        {
            public string LevelTag;
            public string OptionTag;
        }

        #endregion
        #region Public Constructors

        public ProductFragment(RestaurantApp.Model.SectionProductObject product) : base()
        {
            Manager = DroidManager.GetInstance();
            
            CartItem = null;
            Product = product;
            Quantity = 1;
        }
        /// <summary>
        /// The cart quantity is cast to int, so any fractional part is dropped.
        /// </summary>
        public ProductFragment(RestaurantApp.CartItem cartItem) : base()
        {
            Manager = DroidManager.GetInstance();

            CartItem = cartItem;
            Product = cartItem.Product;
            Quantity = (int)cartItem.Quantity;
        }
        
        #endregion
        #region Utilities

        /// <summary>
        /// Order matters: the spinner is shown, the like status is read, the tree is built and
        /// applied, and only then is the spinner hidden. ApplyData runs inside Task.Run here, which
        /// is why all of its view work is posted through RunOnUIThread.
        /// </summary>
        protected async void LoadDataAsync()
        {
            RunOnUIThread(() =>
            {
                LoadingComponent.ToggleLoading(true);
            });
            
            await Task.Run(() =>
            {
                var ratedProductList = Manager.GetUserRatings();
                // A null ratings list yields false; otherwise the product counts as liked when any
                // rating's ResourceId equals its ProductID.
                IsUserLiked = ratedProductList?.Where(query => query.ResourceId == Product.product.ProductID).Any() ?? false;
            });
            
            await Task.Run(() =>
            {
                // A fresh list replaces any earlier tree, so a reload never duplicates levels.
                Levels = new List<ProductLevel>();

                Levels.AddRange(LoadLevels(Product));

                // Suggestions are offered only for a new product; when editing, the existing child
                // lines and ingredients of the cart item are marked as selected instead.
                if (CartItem == null)
                {
                    var suggestionLevels = LoadSuggestionLevels(Product);
                    if (suggestionLevels?.Count > 0)
                    {
                        Levels.AddRange(suggestionLevels);
                    }
                }
                else
                {
                    SetCartItemProducts(CartItem, Levels);
                }

                ApplyData();
            });

            RunOnUIThread(() =>
            {
                LoadingComponent.ToggleLoading(false);
            });
        }

        /// <summary>
        /// Builds the levels of one product: its menu levels first, then its ingredients level only
        /// when that has at least one option. A null product yields an empty list. LoadMenuLevels
        /// calls back into this method for each menu product, which makes the tree nested.
        /// </summary>
        protected List<ProductLevel> LoadLevels(RestaurantApp.Model.SectionProductObject product)
        {
            var levels = new List<ProductLevel>();
            
            if (product == null) return levels;
            
            if (product.IsMenu)
            {
                levels.AddRange(LoadMenuLevels(product));
            }

            var ingredientsLevel = LoadIngredientsLevel(product);
            if (ingredientsLevel.Options.Count > 0)
            {
                levels.Add(ingredientsLevel);
            }
            
            return (levels);
        }
        protected List<ProductLevel> LoadMenuLevels(RestaurantApp.Model.SectionProductObject product)
        {
            var levels = new List<ProductLevel>();
            var menu = product.GetMenu(product.Store.store.StoreID, false);
            
            if (menu == null) return levels;

            foreach (var menuLevel in menu)
            {
                // The level tag is "ML_" plus the menu level number; each option repeats it as
                // LevelTag so a click can find its level again.
                var productLevel = new ProductLevel()
                {
                    Tag = $"ML_{menuLevel.Level.ToString()}",
                    Name = menuLevel.Name,
                    IsOptional = false,
                    Options = new List<ProductOption>()
                };

                foreach (var menuProduct in menuLevel.Products)
                {
                    var productOption = new ProductOption()
                    {
                        Tag = new OptionButtonTag()
                        {
                            LevelTag = $"ML_{menuLevel.Level.ToString()}",
                            OptionTag = menuProduct.product.ProductID.ToString()
                        },
                        IsSelected = false,
                        Product = menuProduct,
                        OptionLevels = new List<ProductLevel>()
                    };

                    // Recursion: each menu product gets its own menu and ingredient levels,
                    // reachable through ProductInnerFragment.
                    productOption.OptionLevels.AddRange(LoadLevels(menuProduct));
                    productLevel.Options.Add(productOption);
                }

                var firstOption = productLevel.Options.FirstOrDefault();
                // A level is shown when it has more than one option or its only option is itself a
                // menu. Example: a level with a single plain product is hidden and that product
                // preselected, so GetProductTotal counts the level as satisfied and prices it
                // without any user input.
                if (productLevel.Options.Count > 1 || firstOption.Product.IsMenu)
                {
                    productLevel.IsVisible = true;
                }
                else
                {
                    productLevel.IsVisible = false;
                    firstOption.IsSelected = true;
                }

                levels.Add(productLevel);
            }
            
            return (levels);
        }
        
        /// <summary>
        /// Always returns a visible, optional level named with the customization string; callers
        /// drop it when it has no options.
        /// </summary>
        protected ProductLevel LoadIngredientsLevel(RestaurantApp.Model.SectionProductObject product)
        {
            var ingredientsLevel = new ProductLevel()
            {
                Tag = INGREDIENTS_LEVEL_TAG,
                Name = GetString(Resource.String.customization),
                IsOptional = true,
                Options = new List<ProductOption>(),
                IsVisible = true
            };
            var productIngredients = product?.GetIngredients()?.ToList();
            
            if (productIngredients == null || !productIngredients.Any()) return (ingredientsLevel);
            
            foreach (var productIngredient in productIngredients)
            {
                // Ingredients for which Manager.GetProduct returns null are skipped, so the level
                // may have fewer options than the product has ingredients.
                var ingredientProduct = Manager.GetProduct(product.Store, productIngredient.ProductIngredientID);
                if (ingredientProduct != null)
                {
                    // OptionTag is the ingredient ID, and OptionLevels is left null because
                    // ingredients have no nested choices.
                    var ingredientOption = new ProductOption()
                    {
                        Tag = new OptionButtonTag()
                        {
                            LevelTag = INGREDIENTS_LEVEL_TAG,
                            OptionTag = productIngredient.ProductIngredientID.ToString()
                        },
                        IsSelected = false,
                        Product = ingredientProduct
                    };
                    ingredientsLevel.Options.Add(ingredientOption);
                }
            }
            
            return (ingredientsLevel);
        }
        /// <summary>
        /// Returns one optional level per product family that contains at least one suggestion, in
        /// the order the families come from GetAllFamilies; a product without a suggestion list
        /// yields no levels.
        /// </summary>
        protected List<ProductLevel> LoadSuggestionLevels(RestaurantApp.Model.SectionProductObject product)
        {
            var suggestionLevels = new List<ProductLevel>();
            if (product.Suggestions == null) return suggestionLevels;
            
            // Keeps only the families that at least one suggestion belongs to, so no empty
            // suggestion level is created.
            var suggestionFamilies = Manager.GetAllFamilies(product.Store.store.StoreID).Where(family => product.Suggestions.Count(suggestion => suggestion.product.ProductFamilyID == family.productFamily.ProductFamilyID) > 0).ToList();
            foreach (var suggestionFamily in suggestionFamilies)
            {
                var suggestions = product.Suggestions.Where(query => query.product.ProductFamilyID == suggestionFamily.productFamily.ProductFamilyID).ToList();
                var suggestionLevel = new ProductLevel()
                {
                    Tag = $"SL_{suggestionFamily.productFamily.ProductFamilyID.ToString()}",
                    Name = suggestionFamily.productFamilyTranslation.Name,
                    IsOptional = true,
                    Options = new List<ProductOption>(),
                    IsVisible = true
                };

                foreach (var suggestion in suggestions)
                {
                    var suggestionOption = new ProductOption()
                    {
                        Tag = new OptionButtonTag() { LevelTag = $"SL_{suggestionFamily.productFamily.ProductFamilyID.ToString()}", OptionTag = suggestion.product.ProductID.ToString() },
                        IsSelected = false,
                        Product = suggestion,
                        OptionLevels = new List<ProductLevel>()
                    };
                    
                    // Mirrors LoadLevels for the suggested product: menu levels first, then a
                    // non-empty ingredients level, stored as the option's nested levels.
                    if (suggestion.IsMenu)
                    {
                        suggestionOption.OptionLevels.AddRange(LoadMenuLevels(suggestion));
                    }

                    var ingredientsLevel = LoadIngredientsLevel(suggestion);
                    if (ingredientsLevel.Options.Count > 0)
                    {
                        suggestionOption.OptionLevels.Add(ingredientsLevel);
                    }

                    suggestionLevel.Options.Add(suggestionOption);
                }
                
                suggestionLevels.Add(suggestionLevel);
            }

            return (suggestionLevels);
        }

        /// <summary>
        /// With no tree only the quantity row is added, at elevation 5; otherwise ApplyLevels adds
        /// the levels and the quantity row itself. The heart icon and total are set last on the UI
        /// thread, so the total reflects the selections just rendered.
        /// </summary>
        protected void ApplyData()
        {
            if (Levels == null)
            {
                ApplyQuantityView(5);
            }
            else
            {
                ApplyLevels();
            }

            RunOnUIThread(() =>
            {
                if (IsUserLiked)
                {
                    LikeButton.SetImageResource(Resource.Drawable.heart_full);
                }
                else
                {
                    LikeButton.SetImageResource(Resource.Drawable.heart_empty);
                }

                UpdateTotal();
            });
        }
        /// <summary>
        /// Views are created on the calling thread, while every AddView is posted to the UI thread
        /// in order, which keeps each header directly above its option container.
        /// </summary>
        protected void ApplyLevels()
        {
            if (Levels == null) return;

            RunOnUIThread(() =>
            {
                // Clearing first lets a tree that is already built be applied again without
                // duplicate rows.
                LevelsContainer.RemoveAllViews();
            });

            // Elevation decreases down the list so upper rows sit above lower ones. Example with
            // three visible levels: headers get 8, 7, 6, containers 7, 6, 5, and the quantity row
            // 5; hidden levels do not lower it.
            var elevation = 5.0 + Levels.Count;
            
            foreach (var level in Levels)
            {
                if (level.IsVisible == false)
                {
                    continue;
                }
                
                //create menu level view
                var menuLevelView = CreateMenuLevelView(level, elevation);
                RunOnUIThread(() =>
                {
                    LevelsContainer.AddView(menuLevelView);
                });

                //create menu level products container view
                elevation -= 1;
                // The container tag is the level tag plus "_PRODS"; MenuLevelButtonClickEvent,
                // SetSelected and ClearMenuLevelSelection rely on this exact form to find it.
                var productsContainerView = CreateProductsContainerView($"{level.Tag}_PRODS", level.Options, level.IsOptional, elevation);
                RunOnUIThread(() =>
                {
                    LevelsContainer.AddView(productsContainerView);
                });
            }

            ApplyQuantityView(elevation);
            LevelsContainer.LayoutTransition = new LayoutTransition();
        }
        /// <summary>
        /// Inflates the header row of a level; for optional levels the optional text is appended to
        /// the name and coloured with Color_1 through a ForegroundColorSpan.
        /// </summary>
        protected View CreateMenuLevelView(ProductLevel level, double elevation)
        {
            var view = LayoutInflater.Inflate(Resource.Layout.ProductMenuLevelItemTemplate, null, false);
            var nameTextView = view.FindViewById<Android.Widget.TextView>(Resource.Id.product_menu_level_name);
            var touchView = view.FindViewById<Android.Widget.Button>(Resource.Id.product_menu_level_button);
            
            if (level.IsOptional)
            {
                var optionalText = GetString(Resource.String.optional);
                var levelText = (level.Name + " " + optionalText);
                
                // obter o span das posições individuais nos textos
                int positionStart = levelText.IndexOf(optionalText);

                // criar SpannableString de acordo com o texto pretendido
                SpannableString spannable = new SpannableString(levelText);

                // definir os styles. Neste caso: foreground color
                spannable.SetSpan(new ForegroundColorSpan(DroidManager.Configuration.AppConfig.Color_1), positionStart, positionStart + optionalText.Length, SpanTypes.ExclusiveExclusive);

                // alterar o texto. Necessário indicar que pretendemos o texto transformado em spannable text
                nameTextView.SetText(spannable, Android.Widget.TextView.BufferType.Spannable);
            }
            else
            {
                nameTextView.Text = level.Name;
            }

            // The header button carries the plain level tag, to which the click handler appends
            // "_PRODS" to find the container it toggles.
            touchView.Tag = level.Tag;
            touchView.Click += MenuLevelButtonClickEvent;

            // Elevation is given in the same unit as the padding and converted with
            // ScreenUtils.GetPixels before it is set.
            view.Elevation = (float)ScreenUtils.GetPixels(elevation);
            
            return (view);
        }
        /// <summary>
        /// Builds the vertical container of option rows with 10 units of padding above and below,
        /// tagged so it can be found and collapsed later.
        /// </summary>
        protected View CreateProductsContainerView(string tag, List<ProductOption> options, bool isOptional, double elevation)
        {
            var layout = new Android.Widget.LinearLayout(Context);
            layout.Orientation = Android.Widget.Orientation.Vertical;
            layout.SetPadding(0, (int)ScreenUtils.GetPixels(10), 0, (int)ScreenUtils.GetPixels(10));
            layout.SetBackgroundResource(Resource.Color.LightGray);
            layout.Tag = tag;
            // -1 and -2 are Android's MATCH_PARENT width and WRAP_CONTENT height.
            var layoutParams = new Android.Widget.LinearLayout.LayoutParams(-1, -2);
            layout.LayoutParameters = layoutParams;
            layout.Elevation = (float)ScreenUtils.GetPixels(elevation);

            foreach (var option in options)
            {
                layout.AddView(CreateMenuLevelProductView(option, isOptional));
            }

            return (layout);
        }
        /// <summary>
        /// The row icon depends on both IsSelected and the level type: checkboxes for optional
        /// levels, radio icons for required ones.
        /// </summary>
        protected View CreateMenuLevelProductView(ProductOption option, bool isOptional)
        {
            var view = LayoutInflater.Inflate(Resource.Layout.ProductMenuLevelProductItemTemplate, null, false);
            var iconImageView = view.FindViewById<Android.Widget.ImageView>(Resource.Id.product_menu_level_product_icon);
            var nameTextView = view.FindViewById<Android.Widget.TextView>(Resource.Id.product_menu_level_product_name);
            var touchView = view.FindViewById<Android.Widget.Button>(Resource.Id.product_menu_level_product_button);
            
            if (option.IsSelected)
            {
                nameTextView.SetTextColor(DroidManager.Configuration.AppConfig.Color_1);
                iconImageView.SetImageResource(isOptional ? Resource.Drawable.checkbox_white_checked : Resource.Drawable.radio_on);
            }
            else
            {
                nameTextView.SetTextColor(DroidManager.Configuration.AppConfig.FontColor);
                iconImageView.SetImageResource(isOptional ? Resource.Drawable.checkbox_gray : Resource.Drawable.radio_off);
            }

            nameTextView.Text = option.Product.productTranslation.Name;
            // A null price is treated as 0, and a price suffix such as " (+" amount ")" is added
            // only for a price above zero, formatted for the pt-PT culture.
            var productPrice = option.Product.Price ?? 0.0m;
            if (productPrice > 0.0m)
            {
                nameTextView.Text += " (+" + IxroVex.Unified.UnifiedUtils.GetCurrencyString(productPrice, "pt-PT", false) + ")";
            }
            
            // The button tag carries the full OptionButtonTag for the click handler, while the row
            // tag is the bare OptionTag string, which SetSelected and ClearMenuLevelSelection
            // search for inside the level's container.
            touchView.Tag = option.Tag;
            touchView.Click += MenuLevelProductButtonClickEvent;
            view.Tag = option.Tag.OptionTag;

            return (view);
        }
        /// <summary>
        /// Virtual, so a subclass can replace the quantity row. Each call inflates a new row and
        /// rebinds QuantityTextView to it, so the quantity handlers always update the latest row.
        /// </summary>
        protected virtual void ApplyQuantityView(double elevation)
        {
            var quantityView = LayoutInflater.Inflate(Resource.Layout.ProductQuantityItemTemplate, null, false);
            var decreaseButton = quantityView.FindViewById<Android.Widget.Button>(Resource.Id.product_quantity_decrease);
            var increaseButton = quantityView.FindViewById<Android.Widget.Button>(Resource.Id.product_quantity_increase);
            QuantityTextView = quantityView.FindViewById<Android.Widget.TextView>(Resource.Id.product_quantity);
            QuantityTextView.Text = Quantity.ToString();
            
            decreaseButton.SetTextColor(DroidManager.Configuration.AppConfig.Color_1);
            decreaseButton.Click += QuantityDecreaseButtonClickEvent;
            increaseButton.SetTextColor(DroidManager.Configuration.AppConfig.Color_1);
            increaseButton.Click += QuantityIncreaseButtonClickEvent;

            quantityView.Elevation = (float)ScreenUtils.GetPixels(elevation);

            RunOnUIThread(() =>
            {
                LevelsContainer.AddView(quantityView);
            });
        }

        /// <summary>
        /// Restores an edited line's choices. Cart lines whose ParentId equals the item's Id are
        /// paired by position with the required levels (first child line to first required level
        /// and so on), the matching option is selected and the method recurses with that child line
        /// into the option's nested levels. Ingredients with a quantity above zero are then
        /// selected by ID.
        /// </summary>
        protected void SetCartItemProducts(CartItem cartItem, List<ProductLevel> levels)
        {
            var addedItems = Manager.CurrentCart.Lines.Where(query => query.ParentId == cartItem.Id).ToList();
            // Hidden single-option levels count here too, since IsOptional is false for every menu
            // level.
            var menuLevels = levels.Where(query => !query.IsOptional).ToList();

            for (int i = 0; i < menuLevels.Count; i++)
            {
                var addedItem = addedItems[i];
                var selectedProduct = menuLevels[i].Options.FirstOrDefault(query => query.Product.product.ProductID == addedItem.ProductId);
                if (selectedProduct != null)
                {
                    selectedProduct.IsSelected = true;
                    SetCartItemProducts(addedItem, selectedProduct.OptionLevels);
                }
            }

            var ingredientsLevel = levels.FirstOrDefault(query => query.Tag == INGREDIENTS_LEVEL_TAG);
            var ingredientsList = cartItem.ProductIngredients?.Where(query => query.Quantity > 0).ToList();
            if (ingredientsList != null && ingredientsLevel != null)
            {
                foreach (var ingredient in ingredientsList)
                {
                    var selectedIngredient = ingredientsLevel.Options.FirstOrDefault(query => query.Product.product.ProductID == ingredient.ProductIngredientID);
                    if (selectedIngredient != null)
                    {
                        selectedIngredient.IsSelected = true;
                    }
                }
            }
        }
        
        /// <summary>
        /// Only repaints the row found through the level's "_PRODS" container and the option tag;
        /// the caller keeps IsSelected in the tree in step.
        /// </summary>
        protected void SetSelected(OptionButtonTag tag, bool isSelected, bool isOptional)
        {
            var view = View.FindViewWithTag(tag.LevelTag + "_PRODS").FindViewWithTag(tag.OptionTag);
            var iconImageView = view.FindViewById<Android.Widget.ImageView>(Resource.Id.product_menu_level_product_icon);
            var nameTextView = view.FindViewById<Android.Widget.TextView>(Resource.Id.product_menu_level_product_name);
            if (isSelected)
            {
                nameTextView.SetTextColor(DroidManager.Configuration.AppConfig.Color_1);
                iconImageView.SetImageResource(isOptional ? Resource.Drawable.checkbox_white_checked : Resource.Drawable.radio_on);
            }
            else
            {
                nameTextView.SetTextColor(DroidManager.Configuration.AppConfig.FontColor);
                iconImageView.SetImageResource(isOptional ? Resource.Drawable.checkbox_gray : Resource.Drawable.radio_off);
            }
        }
        /// <summary>
        /// Total is base price plus the selected options' prices, times quantity. Example: base
        /// 5.00, required choice 1.00, two extras at 0.50 and quantity 2 give (5 + 1 + 1) × 2 =
        /// 14.00. The add area is hidden while any required level reached has no selection.
        /// </summary>
        protected void UpdateTotal()
        {
            var isValidSelection = true;
            
            Total = Product.Price ?? 0.0m;
            Total += GetProductTotal(Levels, ref isValidSelection);
            Total *= Quantity;
            TotalTextView.Text = IxroVex.Unified.UnifiedUtils.GetCurrencyString(Total, "pt-PT", false);

            AddLayout.Visibility = isValidSelection ? ViewStates.Visible : ViewStates.Gone;
        }
        /// <summary>
        /// Required levels add their selected option's price and recurse into that option's nested
        /// levels; optional levels add each selected option's price without recursing.
        /// isValidSelection is only ever set to false, so the caller must start it as true.
        /// </summary>
        protected decimal GetProductTotal(List<ProductLevel> levels, ref bool isValidSelection)
        {
            decimal total = 0.0m;
            foreach (var level in levels)
            {
                if (level.IsOptional == false)
                {
                    var selectedOption = level.Options.FirstOrDefault(query => query.IsSelected);
                    if (selectedOption != null)
                    {
                        total += selectedOption.Product.Price ?? 0.0m;

                        if (selectedOption.OptionLevels != null)
                        {
                            total += GetProductTotal(selectedOption.OptionLevels, ref isValidSelection);
                        }
                    }
                    else
                    {
                        isValidSelection = false;
                    }
                }
                else
                {
                    var selectedList = level.Options.Where(query => query.IsSelected).ToList();
                    foreach (var selected in selectedList)
                    {
                        total += selected.Product.Price ?? 0.0m;
                    }
                }
            }

            return (total);
        }
        /// <summary>
        /// Used for required levels: clears the first selected option in the tree and resets its
        /// row to radio_off and the normal font colour; a level without a selection is left
        /// untouched.
        /// </summary>
        protected void ClearMenuLevelSelection(ProductLevel level)
        {
            var selectedOption = level.Options.FirstOrDefault(query => query.IsSelected);
            if (selectedOption == null) return;
            
            selectedOption.IsSelected = false;

            var view = ((Android.Widget.LinearLayout)View.FindViewWithTag(level.Tag + "_PRODS")).FindViewWithTag(selectedOption.Tag.OptionTag);
            var iconImageView = view.FindViewById<Android.Widget.ImageView>(Resource.Id.product_menu_level_product_icon);
            var nameTextView = view.FindViewById<Android.Widget.TextView>(Resource.Id.product_menu_level_product_name);
            iconImageView.SetImageResource(Resource.Drawable.radio_off);
            nameTextView.SetTextColor(DroidManager.Configuration.AppConfig.FontColor);
        }
        /// <summary>
        /// Adds the top product with each selected ingredient at quantity 1 through the Cart.Add
        /// overload that returns the new line, then adds the menu sub-products; the returned line
        /// lets the caller find the top parent.
        /// </summary>
        protected CartItem AddProductTop(RestaurantApp.Model.SectionProductObject product, List<ProductLevel> levels)
        {
            var ingredientsLevel = levels?.FirstOrDefault(query => query.Tag == INGREDIENTS_LEVEL_TAG);
            var ingredients = new List<SectionProductIngredient>();
            
            if (ingredientsLevel != null)
            {
                var options = ingredientsLevel.Options.Where(query => query.IsSelected).ToList();
                foreach (var option in options)
                {
                    ingredients.Add(new SectionProductIngredient() { ProductIngredientID = option.Product.product.ProductID, Quantity = 1 });
                }
            }

            var productCartItem = Manager.CurrentCart.Add(product, Quantity, (string)null, ingredients, true);
            AddMenuProducts(levels);

            return(productCartItem);
        }
        /// <summary>
        /// A linkedLine below zero, the default, passes true for the flag argument; otherwise the
        /// line is linked to linkedLine. The out values of Add are not used here.
        /// </summary>
        protected void AddProduct(RestaurantApp.Model.SectionProductObject product, List<ProductLevel> levels, int linkedLine = -1)
        {
            var ingredientsLevel = levels?.FirstOrDefault(query => query.Tag == INGREDIENTS_LEVEL_TAG);
            var ingredients = new List<SectionProductIngredient>();
            
            if (ingredientsLevel != null)
            {
                var options = ingredientsLevel.Options.Where(query => query.IsSelected).ToList();
                foreach (var option in options)
                {
                    ingredients.Add(new SectionProductIngredient() { ProductIngredientID = option.Product.product.ProductID, Quantity = 1 });
                }
            }
            
            Manager.CurrentCart.Add(product, Quantity, out List<SectionProductObject> DependentProducts, out string message, out List<SectionProductObject> menu, out int topParentId, out int topLineId, null, ingredients, linkedLine < 0, linkedLine, false);
            // Adding the menu sub-products after the product itself repeats the recursion for
            // nested menus, level by level.
            AddMenuProducts(levels);
        }
        /// <summary>
        /// Only required levels with more than one option become separate cart lines; a level with
        /// exactly one option is skipped, whether hidden or shown.
        /// </summary>
        protected void AddMenuProducts(List<ProductLevel> levels)
        {
            if (levels == null) return;

            var newlevels = levels.Where(query => !query.IsOptional).ToList();
            foreach (var level in newlevels)
            {
                var selectedOption = level.Options.FirstOrDefault(query => query.IsSelected);
                if (level.Options.Count > 1)
                {
                    AddProduct(selectedOption.Product, selectedOption.OptionLevels);
                }
            }
        }
        /// <summary>
        /// Adds every selected option of the suggestion levels, meaning the optional levels other
        /// than ingredients, together with its nested choices, linked to linkedLine.
        /// </summary>
        protected void AddSuggestionProducts(List<ProductLevel> levels, int linkedLine = -1)
        {
            if (levels == null) return;

            var newlevels = levels.Where(query => query.IsOptional && query.Tag != INGREDIENTS_LEVEL_TAG).ToList();
            foreach (var level in newlevels)
            {
                var selectedOptions = level.Options.Where(query => query.IsSelected).ToList();
                foreach (var option in selectedOptions)
                {
                    AddProduct(option.Product, option.OptionLevels, linkedLine);
                }
            }
        }

        /// <summary>
        /// The rating call runs off the UI thread; the like state and heart icon flip only when the
        /// call reports success, so a failed call leaves both as they were.
        /// </summary>
        protected async void LikeProductAsync()
        {
            var success = false;
            
            await Task.Run(() =>
            {
                if (IsUserLiked)
                {
                    success = Product.UnrateProduct();
                }
                else
                {
                    success = Product.RateProductSimple(1, "", "");
                }
            });

            RunOnUIThread(() =>
            {
                if (success)
                {
                    IsUserLiked = !IsUserLiked;
                    LikeButton.SetImageResource(IsUserLiked ? Resource.Drawable.heart_full : Resource.Drawable.heart_empty);
                }
            });
        }

        #endregion
        #region UI Functions

        /// <summary>
        /// Virtual so a subclass can change what happens on back.
        /// </summary>
        protected virtual void BackButtonClickEvent(object sender, EventArgs e)
        {
            RequestReturnNavigation(false);
        }

        protected void LikeButtonClickEvent(object sender, EventArgs e)
        {
            LikeProductAsync();
        }
        
        protected void NutritionalInfoButtonClickEvent(object sender, EventArgs e)
        {
            RequestNavigationTo(new ProductInfoFragment(Product), null, true, TransitionAnimation.SlideRight, false, true, null);
        }

        protected void QuantityDecreaseButtonClickEvent(object sender, EventArgs e)
        {
            var newQuantity = Quantity - 1;
            // Stops at 1: a decrease from 1 would give 0 and returns without any change.
            if (newQuantity == 0) return;

            Quantity = newQuantity;
            QuantityTextView.Text = Quantity.ToString();
            UpdateTotal();
        }

        /// <summary>
        /// No upper limit is applied to the quantity.
        /// </summary>
        protected void QuantityIncreaseButtonClickEvent(object sender, EventArgs e)
        {
            var newQuantity = Quantity + 1;

            Quantity = newQuantity;
            QuantityTextView.Text = Quantity.ToString();
            UpdateTotal();
        }

        /// <summary>
        /// Order: ensure a cart exists; if editing an existing cart, collect the lines linked to
        /// the old item and remove it; add the product and its menu lines; resolve the top parent;
        /// add suggestions linked to it; relink the collected lines. When a new cart is created,
        /// the removal step does not run.
        /// </summary>
        protected virtual void AddButtonClickEvent(object sender, EventArgs e)
        {
            CartItem item = null;
            List<CartItem> dependentItems = null;

            if (Manager.CurrentCart == null || Manager.CurrentCart.StoreId == 0)
            {
                Manager.CreateCart(Product.Store.store.StoreID, false);
            }
            else if (this.CartItem != null)
            {
                dependentItems = Manager.CurrentCart.GetAllItemLinked(CartItem);
                Manager.CurrentCart.Remove(CartItem, true, false);
            }

            item = AddProductTop(Product, Levels);
            // Suggestions and relinked lines attach to the outermost parent line rather than the
            // line just returned.
            item = Manager.CurrentCart.GetTopParent(item);
            AddSuggestionProducts(Levels, item.Id);
            
            if (dependentItems != null && dependentItems.Any())
            {
                foreach (var dependentItem in dependentItems)
                {
                    // The old line was removed, so its dependent lines are pointed at the Id of
                    // the new top line.
                    dependentItem.LinkedLineId = item.Id;
                }
            }

            RequestReturnNavigation(false);
        }

        /// <summary>
        /// Collapses or expands the level's option container; the chevron shows down while the
        /// container is visible and up while it is hidden.
        /// </summary>
        protected void MenuLevelButtonClickEvent(object sender, EventArgs e)
        {
            var button = (Android.Widget.Button)sender;
            var view = View.FindViewWithTag(button.Tag?.ToString() + "_PRODS");
            if (view == null) return;

            view.Visibility = view.Visibility == ViewStates.Visible ? ViewStates.Gone : ViewStates.Visible;
            ((View)button.Parent).FindViewById<Android.Widget.ImageView>(Resource.Id.product_menu_level_icon).SetImageResource(view.Visibility == ViewStates.Visible ? Resource.Drawable.chevron_down : Resource.Drawable.chevron_up);
        }
        /// <summary>
        /// Options with nested levels are configured in a ProductInnerFragment that receives the
        /// option by ref; for a required level the previous choice is cleared first. The option's
        /// own selection is not changed here before navigating.
        /// </summary>
        protected void MenuLevelProductButtonClickEvent(object sender, EventArgs e)
        {
            var button = (Android.Widget.Button)sender;
            var tag = (OptionButtonTag)button.Tag;
            var level = Levels.FirstOrDefault(query => query.Tag == tag.LevelTag);
            
            if (level == null) return;
            
            var option = level.Options.FirstOrDefault(query => query.Tag.OptionTag == tag.OptionTag);

            if (option == null) return;

            if (option.OptionLevels != null && option.OptionLevels.Count > 0)
            {
                if (level.IsOptional == false)
                {
                    ClearMenuLevelSelection(level);
                }

                RequestNavigationTo(new ProductInnerFragment(ref option), null, true, TransitionAnimation.SlideRight, false, true, null);
                return;
            }

            // Required levels act as radio groups: tapping the already selected option does
            // nothing, otherwise the previous choice is cleared before this one is set. Optional
            // options simply toggle.
            if (level.IsOptional == false)
            {
                //caso já esteja seleccionado, nao fazer nada!
                if (option.IsSelected == true) return;
                
                ClearMenuLevelSelection(level);
            }

            option.IsSelected = !option.IsSelected;
            SetSelected(tag, option.IsSelected, level.IsOptional);
            UpdateTotal();
        }

        /// <summary>
        /// Reports the final like state of this product to listeners of the static event when the
        /// user leaves.
        /// </summary>
        private void BackPressedEvent(object sender, EventArgs e)
        {
            OnProductFavoriteStatusChanged?.Invoke(this, new StoreProductsFragment.ProductItem() {IsUserLiked = IsUserLiked, Product = Product});
        }

        #endregion

        #region Activity Callbacks

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.ProductFragmentLayout, container, false);
            return(view);
        }
        /// <summary>
        /// A tree that already exists, for example after returning from ProductInnerFragment with
        /// the fragment instance kept, is re-rendered instead of reloaded. Handlers are removed
        /// before being added so repeated calls never attach them twice.
        /// </summary>
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            if (Levels == null)
            {
                LoadDataAsync();
            }
            else
            {
                ApplyData();
            }
            
            // Loads the first product image, if any, with app_background as the fallback drawable.
            ImageView.LoadImage(Activity, Product.images?.FirstOrDefault()?.ProductImagePath, "c_fill", true, null, null, true, Resource.Drawable.app_background, null, true, false, null, null, null);
                        
            NameTextView.Text = Product.productTranslation.Name;
            DescriptionTextView.Text = Product.productTranslation.Description;
            // The description view is hidden when the text is blank so it takes no space.
            if (string.IsNullOrWhiteSpace(DescriptionTextView.Text))
            {
                DescriptionTextView.Visibility = ViewStates.Gone;
            }

            BackButton.Click -= BackButtonClickEvent;
            BackButton.Click += BackButtonClickEvent;

            LikeButton.Click -= LikeButtonClickEvent;
            LikeButton.Click += LikeButtonClickEvent;
            
            NutritionalInfoButton.SetTextColor(DroidManager.Configuration.AppConfig.Color_1);
            NutritionalInfoButton.Click -= NutritionalInfoButtonClickEvent;
            NutritionalInfoButton.Click += NutritionalInfoButtonClickEvent;

            AddButton.Click -= AddButtonClickEvent;
            AddButton.Click += AddButtonClickEvent;

            // BackPressed is removed again in OnDestroyView, keeping one subscription per live
            // view.
            BackPressed -= BackPressedEvent;
            BackPressed += BackPressedEvent;
        }
        /// <summary>
        /// Detaches the back handler so a destroyed view no longer raises the favourite event.
        /// </summary>
        public override void OnDestroyView()
        {
            base.OnDestroyView();

            BackPressed -= BackPressedEvent;
        }
        #endregion
    }
}
