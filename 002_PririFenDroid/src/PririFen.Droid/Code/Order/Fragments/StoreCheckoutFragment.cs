/*
 * Builds the checkout screen for a store order. It lists the current cart's top-level lines with
 * their nested option lines and lets the user change quantities, remove or edit lines, add a
 * cutlery or bag fee product for delivery orders, and enter a table number and observations.
 * OnViewCreated wires the header, text fields and handlers, restores the table and observation
 * text from the cart's ClientExtraInfo, and then calls LoadDataAsync. LoadDataAsync strips any
 * earlier cutlery, bag and loyalty state off the shared cart before it renders lines and totals.
 * The handlers change DroidManager.Instance.CurrentCart directly and then refresh the totals, and
 * most also refresh the forward button through ValidateForwardButtonEnabled. Pressing forward
 * writes the order mode and extra info into the cart and validates it with loyalty, then opens
 * either the voucher screen or, after ApplyLoyalty, the invoice screen.
 */
namespace PririFen.Droid.Code.Order.Fragments
{
    using Android.Graphics;
    using Android.OS;
    using Android.Runtime;
    using Android.Text;
    using Android.Text.Style;
    using Android.Util;
    using Android.Views;
    using Android.Widget;
    using Code.Components;
    using RestaurantApp;
    using static RestaurantApp.Cart;
    using RestaurantApp.Model;
    using System;
    using System.Threading.Tasks;
    using System.Collections.Generic;
    using System.Linq;
    using IxroVex.Unified;
    using Android.Content;

    /// <summary>
    /// Holds checkout state for one store, while the cart itself is the shared DroidManager
    /// instance that every handler here reads and changes.
    /// </summary>
    public class StoreCheckoutFragment : Fragment
    {
        /// <summary>
        /// Matched against CharacteristicId in the constructor; together with the option id below
        /// it marks a store as having table service.
        /// </summary>
        private const int CHARACTERISTIC_SERVICE_ID = 6;
        private const int CHARACTERISTIC_OPTION_SERVICE_TABLES_ID = 46;

        /// <summary>
        /// These lookups run again on every access through View, so they can only be used after
        /// OnCreateView has produced the view.
        /// </summary>
        private LinearLayout ItemsContainer => View.FindViewById<LinearLayout>(Resource.Id.store_checkout_items_container);
        private View ObservationsView => View.FindViewById<View>(Resource.Id.store_checkout_obs);
        private View TableView => View.FindViewById<View>(Resource.Id.store_checkout_table);
        private CheckBox CutleryCheckBox => View.FindViewById<CheckBox>(Resource.Id.store_checkout_cutlery);
        private RadioGroup BagRadioGroup => View.FindViewById<RadioGroup>(Resource.Id.store_checkout_bag_group);
        private RadioButton AddBagRadioButton => View.FindViewById<RadioButton>(Resource.Id.store_checkout_add_bag);
        private TextView SubtotalTextView => View.FindViewById<TextView>(Resource.Id.store_checkout_subtotal);
        private TextView TotalTextView => View.FindViewById<TextView>(Resource.Id.store_checkout_total);
        private TextView VATTextView => View.FindViewById<TextView>(Resource.Id.store_checkout_vat);
        private Button ForwardButton => View.FindViewById<Button>(Resource.Id.store_checkout_forward);

        /// <summary>
        /// Created in OnViewCreated; TableTextField stays null unless StoreHasTableService is true,
        /// which is why each use of it sits behind that flag.
        /// </summary>
        private TextFieldComponent ObservationsTextField { get; set; }
        private TextFieldComponent TableTextField { get; set; }
        private StoreObject Store { get; set; }
        /// <summary>
        /// Filled on a worker thread in LoadDataAsync and null when the store has no such product,
        /// in which case cart calls fall back to -1 as the product id.
        /// </summary>
        private SectionProductObject CutleryProduct { get; set; }
        private SectionProductObject BagFeeProduct { get; set; }
        /// <summary>
        /// Fixed at construction; decides whether the table field is shown, required for forward,
        /// and written into ClientExtraInfo.
        /// </summary>
        private bool StoreHasTableService { get; set; }

        /// <summary>
        /// Table service is considered only for takeaway orders: it is set when a store
        /// characteristic with CharacteristicId 6 has Id 46. A null StoreCharacteristics list
        /// yields null through the conditional chain, which ?? turns into false.
        /// </summary>
        public StoreCheckoutFragment(StoreObject store)
        {
            this.Store = store;
            if (Code.Order.Fragments.OrderFragment.DeliveryType == DeliveryTypeEnum.Takeaway)
            {
                if (this.Store.StoreCharacteristics?.Where(query => query.CharacteristicId == CHARACTERISTIC_SERVICE_ID)?.ToList()?.Any(query => query.Id == CHARACTERISTIC_OPTION_SERVICE_TABLES_ID) ?? false)
                {
                    this.StoreHasTableService = true;
                }
            }
        }

        /// <summary>
        /// Runs the cart cleanup on a worker thread and the view work on the UI thread; being async
        /// void, it is not awaited by OnViewCreated, which returns before the lines are drawn.
        /// </summary>
        private async void LoadDataAsync()
        {
            RunOnUIThread(() =>
            {
                LoadingComponent.ToggleLoading(true);
            });

            await Task.Run(() =>
            {
                this.CutleryProduct = DroidManager.GetCutleryProduct(this.Store);
                this.BagFeeProduct = DroidManager.GetBagFeeProduct(this.Store);

                // Clearing cutlery, bag fee, loyalty and the previous request returns the cart to
                // its plain item lines, so the checkbox and radio group can start unchecked and
                // still agree with the cart.
                DroidManager.Instance.CurrentCart.CleanProduct(this.CutleryProduct?.product.ProductID ?? -1);
                DroidManager.Instance.CurrentCart.CleanProduct(this.BagFeeProduct?.product.ProductID ?? -1);
                DroidManager.Instance.CurrentCart.ResetLoyalty();
                DroidManager.Instance.CurrentCart.SymeLioRequest = null;
            });

            RunOnUIThread(() =>
            {
                this.ApplyLines();

                // Cutlery and bag options are only set up for delivery orders; for other types
                // these controls keep the visibility the layout gives them.
                if (Code.Order.Fragments.OrderFragment.DeliveryType == DeliveryTypeEnum.Delivery)
                {
                    if (this.CutleryProduct != null)
                    {
                        this.CutleryCheckBox.Visibility = ViewStates.Visible;
                        this.CutleryCheckBox.Text = this.GetString(Resource.String.checkout_cutlery_checkbox_text);
                        // The price suffix is added only for a positive price; a zero price leaves
                        // the plain label.
                        if (this.CutleryProduct.Price > decimal.Zero)
                        {
                            this.CutleryCheckBox.Text += " (+" + UnifiedUtils.GetCurrencyString(this.CutleryProduct.Price, "pt-PT") + ")";
                        }
                        this.CutleryCheckBox.Checked = false;
                        // Removing before adding keeps exactly one subscription when this runs
                        // again on the same view, so one click does not add the product twice.
                        this.CutleryCheckBox.Click -= this.CutleryCheckBoxClickEvent;
                        this.CutleryCheckBox.Click += this.CutleryCheckBoxClickEvent;
                    }

                    if (this.BagFeeProduct != null)
                    {
                        this.BagRadioGroup.Visibility = ViewStates.Visible;
                        this.AddBagRadioButton.Text = this.GetString(Resource.String.checkout_add_bag_radio_text);
                        if (this.BagFeeProduct.Price > decimal.Zero)
                        {
                            this.AddBagRadioButton.Text += " (+" + UnifiedUtils.GetCurrencyString(this.BagFeeProduct.Price, "pt-PT") + ")";
                        }
                        // On the first load ClearCheck runs before the handler is attached and
                        // does not touch the cart; on a later load it would clean the bag fee line
                        // that was already removed above.
                        this.BagRadioGroup.ClearCheck();
                        this.BagRadioGroup.CheckedChange -= this.BagRadioGroupCheckedChangeEvent;
                        this.BagRadioGroup.CheckedChange += this.BagRadioGroupCheckedChangeEvent;
                    }
                }

                // Totals and the forward state are recomputed after the cleanup, since the cart no
                // longer holds the removed cutlery, bag and loyalty lines.
                this.UpdateCartTotals();
                this.ForwardButton.Enabled = this.ValidateForwardButtonEnabled();

                LoadingComponent.ToggleLoading(false);
            });
        }

        /// <summary>
        /// Rebuilds the list from scratch with one inflated template per line without a ParentId.
        /// Each row is tagged L_ plus the line id so UpdateItemView and the remove dialog can find
        /// it later, and its nested lines are listed inside it followed by an edit button.
        /// </summary>
        private void ApplyLines()
        {
            this.ItemsContainer.RemoveAllViews();

            List<CartItem> parentItems = DroidManager.Instance.CurrentCart.Lines?.Where(query => !query.ParentId.HasValue)?.ToList();
            foreach (CartItem parentItem in parentItems)
            {
                View checkoutItem = this.LayoutInflater.Inflate(Resource.Layout.StoreCheckoutItemTemplate, null, false);

                TextView itemName = checkoutItem.FindViewById<TextView>(Resource.Id.checkout_item_name);
                LinearLayout itemChildrenContainer = checkoutItem.FindViewById<LinearLayout>(Resource.Id.checkout_item_children_container);
                TextView itemQuantity = checkoutItem.FindViewById<TextView>(Resource.Id.checkout_item_quantity);
                Button itemDecrease = checkoutItem.FindViewById<Button>(Resource.Id.checkout_item_decrease);
                Button itemIncrease = checkoutItem.FindViewById<Button>(Resource.Id.checkout_item_increase);

                checkoutItem.Tag = "L_" + parentItem.Id.ToString();
                itemName.SetText(this.GetItemTextSpannable(parentItem), TextView.BufferType.Spannable);
                List<CartItem> child = DroidManager.Instance.CurrentCart.Lines.Where(query => query.ParentId == parentItem.Id)?.ToList();
                if (child.Any())
                {
                    this.ApplyChildLines(itemChildrenContainer, child);
                    itemChildrenContainer.AddView(this.CreateEditButton(parentItem.Id));
                }
                // The format prints the quantity with no decimals, e.g. a decimal quantity of 2.00
                // shows as 2.
                itemQuantity.Text = string.Format("{0:0}", parentItem.Quantity);
                itemDecrease.SetTextColor(DroidManager.Configuration.AppConfig.Color_1);
                // The line id is kept in the tag and parsed back with int.Parse in the click
                // handlers, so line ids are expected to fit in an int.
                itemDecrease.Tag = parentItem.Id;
                itemDecrease.Click += this.ItemDecreaseButtonClickEvent;
                itemIncrease.SetTextColor(DroidManager.Configuration.AppConfig.Color_1);
                itemIncrease.Tag = parentItem.Id;
                itemIncrease.Click += this.ItemIncreaseButtonClickEvent;

                this.ItemsContainer.AddView(checkoutItem);
            }
        }

        /// <summary>
        /// Shows the product name followed by the line price (MenuValue times Quantity) and colours
        /// only the price part; e.g. a value of 3 at quantity 2 prints the formatted 6 in Color_1
        /// after the name.
        /// </summary>
        private SpannableString GetItemTextSpannable(CartItem cartItem)
        {
            string value = UnifiedUtils.GetCurrencyString(cartItem.MenuValue * cartItem.Quantity, "pt-PT", false);
            string itemText = cartItem.ProductName + " " + value;
            int index = itemText.IndexOf(value);

            SpannableString itemTextSpannable = new SpannableString(itemText);
            itemTextSpannable.SetSpan(new ForegroundColorSpan(DroidManager.Configuration.AppConfig.Color_1), index, index + value.Length, SpanTypes.ExclusiveExclusive);

            return itemTextSpannable;
        }

        /// <summary>
        /// Walks the parent links depth first and adds every descendant as a flat TextView in the
        /// same container, so a grandchild follows its own parent directly with no extra
        /// indentation.
        /// </summary>
        private void ApplyChildLines(LinearLayout childrenContainer, List<CartItem> items)
        {
            foreach (var item in items)
            {
                childrenContainer.AddView(this.CreateChildLine(item));
                List<CartItem> child = DroidManager.Instance.CurrentCart.Lines.Where(query => query.ParentId == item.Id)?.ToList();
                if (child.Any())
                {
                    this.ApplyChildLines(childrenContainer, child);
                }
            }
        }

        /// <summary>
        /// Child lines use the light font and the configured font colour; GetDimension returns
        /// pixels, hence the Px unit in SetTextSize.
        /// </summary>
        private TextView CreateChildLine(CartItem childItem)
        {
            TextView childLine = new TextView(this.Context)
            {
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent),
                Typeface = AndroidX.Core.Content.Resources.ResourcesCompat.GetFont(this.Activity, Resource.Font.font_light),
                Text = childItem.ProductName
            };
            childLine.SetTextColor(DroidManager.Configuration.AppConfig.FontColor);
            childLine.SetTextSize(ComplexUnitType.Px, this.Resources.GetDimension(Resource.Dimension.normal_text_size));
            return childLine;
        }

        /// <summary>
        /// Produces a text-only underlined button with no padding, background or minimum size so it
        /// reads like a link; its tag holds the parent line id used by EditButtonClickEvent.
        /// </summary>
        private Button CreateEditButton(long lineID)
        {
            Button editButton = new Button(this.Context)
            {
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent),
                Typeface = AndroidX.Core.Content.Resources.ResourcesCompat.GetFont(this.Activity, Resource.Font.font_light),
                PaintFlags = PaintFlags.UnderlineText,
                Background = null,
                Text = this.GetString(Resource.String.checkout_edit_product),
                Tag = lineID
            };
            editButton.SetPadding(0, 0, 0, 0);
            editButton.SetMinWidth(0);
            editButton.SetMinimumWidth(0);
            editButton.SetMinHeight(0);
            editButton.SetMinimumHeight(0);
            editButton.SetAllCaps(false);
            editButton.SetTextColor(DroidManager.Configuration.AppConfig.Color_1);
            editButton.SetTextSize(ComplexUnitType.Px, this.Resources.GetDimension(Resource.Dimension.normal_text_size));
            editButton.Click += this.EditButtonClickEvent;
            return editButton;
        }

        /// <summary>
        /// Forward is allowed only when the cart has items and a table number is typed where table
        /// service applies. Delivery orders also need a bag answer and something besides the
        /// add-ons: Count 1 with cutlery or bag fails, and Count 2 holding both cutlery and bag
        /// fails, while Count 2 with cutlery and one other item passes.
        /// </summary>
        private bool ValidateForwardButtonEnabled()
        {
            if (DroidManager.Instance.CurrentCart == null || DroidManager.Instance.CurrentCart.Count == decimal.Zero)
            {
                return false;
            }

            if (this.StoreHasTableService && string.IsNullOrWhiteSpace(this.TableTextField.Text))
            {
                return false;
            }

            if (Code.Order.Fragments.OrderFragment.DeliveryType == DeliveryTypeEnum.Delivery)
            {
                // CheckedRadioButtonId is -1 while nothing is checked, so a visible but unanswered
                // bag question blocks forward.
                if (this.BagRadioGroup.Visibility == ViewStates.Visible && this.BagRadioGroup.CheckedRadioButtonId <= 0)
                {
                    return false;
                }

                // A missing cutlery or bag product is looked up as -1.
                bool hasCutlery = DroidManager.Instance.CurrentCart.Lines.Any(query => query.ProductId == (this.CutleryProduct?.product.ProductID ?? -1));
                bool hasBag = DroidManager.Instance.CurrentCart.Lines.Any(query => query.ProductId == (this.BagFeeProduct?.product.ProductID ?? -1));
                if (DroidManager.Instance.CurrentCart.Count == decimal.One && (hasCutlery || hasBag))
                {
                    return false;
                }

                if (DroidManager.Instance.CurrentCart.Count == decimal.One + decimal.One && hasCutlery && hasBag)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Subtotal and total both show the cart Total; the VAT view is only coloured in
        /// OnViewCreated.
        /// </summary>
        private void UpdateCartTotals()
        {
            string total = UnifiedUtils.GetCurrencyString(DroidManager.Instance.CurrentCart.Total, "pt-PT", false);
            this.SubtotalTextView.Text = total;
            this.TotalTextView.Text = total;
        }

        /// <summary>
        /// Refreshes one top-level row in place instead of rebuilding the list, and quietly returns
        /// if the tagged row or either of its text views is not found.
        /// </summary>
        private void UpdateItemView(CartItem cartItem)
        {
            View itemView = this.ItemsContainer.FindViewWithTag("L_" + cartItem.Id.ToString());
            if (itemView == null) return;

            TextView itemName = itemView.FindViewById<TextView>(Resource.Id.checkout_item_name);
            if (itemName == null) return;

            TextView itemQuantity = itemView.FindViewById<TextView>(Resource.Id.checkout_item_quantity);
            if (itemQuantity == null) return;

            itemName.SetText(this.GetItemTextSpannable(cartItem), TextView.BufferType.Spannable);
            itemQuantity.Text = string.Format("{0:0}", cartItem.Quantity);
        }

        /// <summary>
        /// Writes the order mode and extra info into the cart, runs ValidateWithLoyalty off the UI
        /// thread, and opens the voucher screen when the loyalty card has a prize or voucher;
        /// otherwise it runs ApplyLoyalty and opens the invoice screen. Each failure hides the
        /// loading indicator and shows the same error dialog.
        /// </summary>
        private async void ValidateCartAsync()
        {
            RunOnUIThread(() =>
            {
                LoadingComponent.ToggleLoading(true);
            });

            // Takeaway orders call SetRestaurant and all other delivery types call SetTakAway.
            if (Code.Order.Fragments.OrderFragment.DeliveryType == DeliveryTypeEnum.Takeaway)
            {
                DroidManager.Instance.CurrentCart.SetRestaurant();
            }
            else
            {
                DroidManager.Instance.CurrentCart.SetTakAway();
            }

            // With table service the extra info is the Mesa prefix, the table number, a newline
            // and the observations; OnViewCreated parses exactly this shape back when the screen
            // is shown again.
            if (this.StoreHasTableService)
            {
                DroidManager.Instance.CurrentCart.ClientExtraInfo = "Mesa " + this.TableTextField.Text + "\n" + this.ObservationsTextField.Text;
            }
            else
            {
                DroidManager.Instance.CurrentCart.ClientExtraInfo = this.ObservationsTextField.Text;
            }

            // Any result other than Valid, including the Unknown start value, stops the flow.
            ValidationResult cartValidation = ValidationResult.Unknown;
            await Task.Run(() =>
            {
                cartValidation = DroidManager.Instance.CurrentCart.ValidateWithLoyalty();
            });

            if (cartValidation != ValidationResult.Valid)
            {
                RunOnUIThread(() =>
                {
                    LoadingComponent.ToggleLoading(false);
                });

                new AlertDialogError(this.Activity, this.GetString(Resource.String.checkout_dialog_validation_error_title), this.GetString(Resource.String.checkout_dialog_validation_error_message)).Show();
                return;
            }

            // When the card has prizes or vouchers, ApplyLoyalty is skipped here and the voucher
            // fragment is opened with the card instead.
            CardInformation card = DroidManager.Instance.CurrentCart.LoyaltyCardInformation;
            if (card != null)
            {
                if ((card.Prizes != null && card.Prizes.Any()) || (card.Vouchers != null && card.Vouchers.Any()))
                {
                    RunOnUIThread(() =>
                    {
                        LoadingComponent.ToggleLoading(false);
                        this.RequestNavigationTo(new StoreCheckoutVoucherFragment(this.Store, card));
                    });
                    return;
                }
            }

            // Reset so the second background call is judged on its own result, not on the earlier
            // Valid.
            cartValidation = ValidationResult.Unknown;
            await Task.Run(() =>
            {
                cartValidation = DroidManager.Instance.CurrentCart.ApplyLoyalty();
            });

            if (cartValidation != ValidationResult.Valid)
            {
                RunOnUIThread(() =>
                {
                    LoadingComponent.ToggleLoading(false);
                });

                new AlertDialogError(this.Activity, this.GetString(Resource.String.checkout_dialog_validation_error_title), this.GetString(Resource.String.checkout_dialog_validation_error_message)).Show();
                return;
            }

            RunOnUIThread(() =>
            {
                LoadingComponent.ToggleLoading(false);
                this.RequestNavigationTo(new StoreCheckoutInvoiceFragment(this.Store, false, false));
            });
        }

        /// <summary>
        /// A quantity of one asks for confirmation before removal, while higher quantities drop by
        /// one and refresh just the row and the totals.
        /// </summary>
        private void ItemDecreaseButtonClickEvent(object sender, EventArgs e)
        {
            // The tag holds the line id set in ApplyLines.
            int lineID = int.Parse((sender as Button)?.Tag.ToString());

            // Only top-level lines match, since only their rows carry quantity buttons.
            CartItem cartItem = DroidManager.Instance.CurrentCart.Lines.FirstOrDefault(query => query.ParentId == null && query.Id == lineID);
            if (cartItem == null) return;

            if (cartItem.Quantity == decimal.One)
            {
                // Declared before it is assigned so the confirm callback can capture it and
                // dismiss its own dialog.
                AlertDialogMessage alertDialog = null;
                alertDialog = new AlertDialogMessage(this.Activity, this.GetString(Resource.String.remove), this.GetString(Resource.String.checkout_dialog_remove_confirmation_message), this.Activity.GetDrawable(Resource.Drawable.dialog_remove), null, this.GetString(Resource.String.remove), (x, c) =>
                {
                    cartItem.Quantity -= decimal.One;
                    // Linked lines are collected before Remove, and their tags are then used to
                    // take matching rows off the list as well.
                    List<CartItem> childLines = DroidManager.Instance.CurrentCart.GetAllItemLinked(cartItem);
                    DroidManager.Instance.CurrentCart.Remove(cartItem);

                    this.ItemsContainer.RemoveView(this.ItemsContainer.FindViewWithTag("L_" + lineID.ToString()));

                    if (childLines != null && childLines.Any())
                    {
                        foreach (CartItem childLine in childLines)
                        {
                            this.ItemsContainer.RemoveView(this.ItemsContainer.FindViewWithTag("L_" + childLine.Id.ToString()));
                        }
                    }

                    this.UpdateCartTotals();
                    // Removal can leave only add-ons or an empty cart, so the forward state is
                    // checked again here.
                    this.ForwardButton.Enabled = this.ValidateForwardButtonEnabled();
                    alertDialog.Dismiss();
                }, this.GetString(Resource.String.cancel), null);
                alertDialog.Show();
            }
            else
            {
                cartItem.Quantity -= decimal.One;
                this.UpdateItemView(cartItem);
                this.UpdateCartTotals();
            }
        }

        /// <summary>
        /// Adds one unit to a top-level line and refreshes its row and the totals.
        /// </summary>
        private void ItemIncreaseButtonClickEvent(object sender, EventArgs e)
        {
            int lineID = int.Parse((sender as Button)?.Tag.ToString());

            CartItem cartItem = DroidManager.Instance.CurrentCart.Lines.FirstOrDefault(query => query.ParentId == null && query.Id == lineID);
            if (cartItem == null) return;

            cartItem.Quantity += decimal.One;
            this.UpdateItemView(cartItem);
            this.UpdateCartTotals();
        }

        /// <summary>
        /// Finds the line by id at any depth and opens the product screen for it.
        /// </summary>
        private void EditButtonClickEvent(object sender, EventArgs e)
        {
            int lineID = int.Parse((sender as Button)?.Tag.ToString());

            CartItem item = DroidManager.Instance.CurrentCart.Lines.FirstOrDefault(query => query.Id == lineID);
            if (item == null) return;

            this.RequestNavigationTo(new ProductFragment(item));
        }

        /// <summary>
        /// Checking adds the cutlery product through AddUniqueProduct and unchecking cleans it;
        /// with no cutlery product the id passed is -1.
        /// </summary>
        private void CutleryCheckBoxClickEvent(object sender, EventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            if (checkBox == null) return;

            if (checkBox.Checked)
            {
                DroidManager.Instance.CurrentCart.AddUniqueProduct(this.CutleryProduct?.product.ProductID ?? -1);
            }
            else
            {
                DroidManager.Instance.CurrentCart.CleanProduct(this.CutleryProduct?.product.ProductID ?? -1);
            }
            this.UpdateCartTotals();
        }

        /// <summary>
        /// Any checked id other than the add-bag button, including -1 after ClearCheck, removes the
        /// bag fee line; the forward state is rechecked because delivery needs a bag answer.
        /// </summary>
        private void BagRadioGroupCheckedChangeEvent(object sender, RadioGroup.CheckedChangeEventArgs e)
        {
            if (e.CheckedId == this.AddBagRadioButton.Id)
            {
                DroidManager.Instance.CurrentCart.AddUniqueProduct(this.BagFeeProduct?.product.ProductID ?? -1);
            }
            else
            {
                DroidManager.Instance.CurrentCart.CleanProduct(this.BagFeeProduct?.product.ProductID ?? -1);
            }
            this.UpdateCartTotals();
            this.ForwardButton.Enabled = this.ValidateForwardButtonEnabled();
        }

        /// <summary>
        /// Repeats the enabled rule before starting validation, so a click only goes through on a
        /// cart that currently passes it.
        /// </summary>
        private void ForwardButtonClickEvent(object sender, EventArgs e)
        {
            if(!this.ValidateForwardButtonEnabled())
            {
                return;
            }
            this.ValidateCartAsync();
        }

        /// <summary>
        /// Runs after each edit of the table field, so forward turns on as soon as a table number
        /// is typed and off when it is cleared.
        /// </summary>
        private void TableTextFieldAfterTextChangeEvent(object sender, string e)
        {
            this.ForwardButton.Enabled = this.ValidateForwardButtonEnabled();
        }

        /// <summary>
        /// Going back strips the cutlery and bag fee lines, so earlier screens see the cart without
        /// the add-ons chosen here; a null or non-positive product id is skipped.
        /// </summary>
        private void BackPressedEvent(object sender, EventArgs e)
        {
            if (DroidManager.Instance.CurrentCart != null)
            {
                if (this.CutleryProduct?.product?.ProductID > 0)
                {
                    DroidManager.Instance.CurrentCart.CleanProduct(this.CutleryProduct.product.ProductID);
                }
                if (this.BagFeeProduct?.product?.ProductID > 0)
                {
                    DroidManager.Instance.CurrentCart.CleanProduct(this.BagFeeProduct.product.ProductID);
                }
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Inflated without attaching, as the container attaches the returned view itself.
            return inflater.Inflate(Resource.Layout.StoreCheckoutFragmentLayout, container, false);
        }

        /// <summary>
        /// The header is hooked first so it shows even with no cart or a StoreId of 0, in which
        /// case setup stops and no handlers, fields or data load are set. The text fields are
        /// created before ClientExtraInfo is parsed into them, and LoadDataAsync starts last.
        /// </summary>
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            this.HookHeaderComponent(this.GetString(Resource.String.checkout), false);
            this.HeaderComponent.SetSubtitle(this.GetString(Resource.String.checkout_subtitle));
            if (DroidManager.Instance.CurrentCart == null || DroidManager.Instance.CurrentCart.StoreId == 0)
            {
                return;
            }

            this.SubtotalTextView.SetTextColor(DroidManager.Configuration.AppConfig.Color_1);
            this.TotalTextView.SetTextColor(DroidManager.Configuration.AppConfig.Color_1);
            this.VATTextView.SetTextColor(DroidManager.Configuration.AppConfig.Color_1);

            // Removing before adding keeps one subscription if this runs again for the same
            // fragment instance.
            this.BackPressed -= this.BackPressedEvent;
            this.BackPressed += this.BackPressedEvent;

            // Observations are capped at 64 characters and the table number, below, at 5 numeric
            // characters on a single line.
            this.ObservationsTextField = new TextFieldComponent(this.ObservationsView, false)
            {
                EditTextMaxChar = 64,
                TextLabel = this.GetString(Resource.String.observations)
            };

            if (this.StoreHasTableService)
            {
                this.TableTextField = new TextFieldComponent(this.TableView, false)
                {
                    EditTextMaxChar = 5,
                    TextLabel = this.GetString(Resource.String.store_checkout_table),
                    InputType = InputTypes.ClassNumber
                };
                this.TableTextField.SetSingleLine();
                this.TableTextField.AfterTextChanged -= this.TableTextFieldAfterTextChangeEvent;
                this.TableTextField.AfterTextChanged += this.TableTextFieldAfterTextChangeEvent;
                this.TableView.Visibility = ViewStates.Visible;
            }

            if (!string.IsNullOrWhiteSpace(DroidManager.Instance.CurrentCart.ClientExtraInfo))
            {
                // Parses the shape ValidateCartAsync writes: the text between the 5-character Mesa
                // prefix and the first newline becomes the table number, and the rest becomes the
                // observations. E.g. Mesa 7, a newline and extra sauce gives table 7 and
                // observations extra sauce; anything not in that shape goes wholly into
                // observations.
                if (this.StoreHasTableService && DroidManager.Instance.CurrentCart.ClientExtraInfo.StartsWith("Mesa ", StringComparison.Ordinal) && DroidManager.Instance.CurrentCart.ClientExtraInfo.Contains("\n"))
                {
                    int separatorIndex = DroidManager.Instance.CurrentCart.ClientExtraInfo.IndexOf("\n");
                    this.TableTextField.Text = DroidManager.Instance.CurrentCart.ClientExtraInfo.Substring(5, separatorIndex - 5);
                    // A trailing newline with nothing after it leaves the observations field
                    // untouched.
                    if (DroidManager.Instance.CurrentCart.ClientExtraInfo.Length - separatorIndex - 1 > 0)
                    {
                        this.ObservationsTextField.Text = DroidManager.Instance.CurrentCart.ClientExtraInfo.Substring(separatorIndex + 1, DroidManager.Instance.CurrentCart.ClientExtraInfo.Length - separatorIndex - 1);
                    }
                }
                else
                {
                    this.ObservationsTextField.Text = DroidManager.Instance.CurrentCart.ClientExtraInfo;
                }
            }

            this.ForwardButton.Click -= this.ForwardButtonClickEvent;
            this.ForwardButton.Click += this.ForwardButtonClickEvent;

            this.LoadDataAsync();
        }
    }
}
