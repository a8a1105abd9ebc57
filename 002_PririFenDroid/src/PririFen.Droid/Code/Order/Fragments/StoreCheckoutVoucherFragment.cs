/*
 * Shows the checkout discount step for a store order: the cart subtotal, earned loyalty points,
 * and two ways to discount, picking one voucher from the card or redeeming all prizes with points.
 * Every action follows the same pattern: show the loading indicator, run a cart loyalty call on a
 * background task, then update the views on the UI thread. Resets call the cart's ResetLoyalty,
 * while applies mark a voucher or all prizes for rebate and then call ApplyLoyalty. Applying one
 * option disables the other option's control until it is reset. LoadDataAsync wires the handlers,
 * and the invoice button continues to StoreCheckoutInvoiceFragment.
 */
using RestaurantApp;
using RestaurantApp.Model;

using PririFen.Droid.Code.Components;

using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Text;
using Android.Text.Style;

using AndroidX.Core.Content;
using AndroidX.Core.Content.Resources;

using System.Linq;
using System;
using System.Threading.Tasks;

using Unified.Droid.Utils;

using IxroVex.Unified;

namespace PririFen.Droid.Code.Order.Fragments
{
    public class StoreCheckoutVoucherFragment : Fragment
    {
        #region View Utilities

        /// <summary>
        /// Each of these view properties calls FindViewById on every access, so they only work once
        /// the fragment's view exists, from OnViewCreated on.
        /// </summary>
        private View VouchersView { get { return View.FindViewById<View>(Resource.Id.checkout_voucher_apply); } }

        private CheckBox RedeemCheckBox { get { return View.FindViewById<CheckBox>(Resource.Id.checkout_voucher_redeem); } }

        private TextView PointsTextView { get { return View.FindViewById<TextView>(Resource.Id.checkout_voucher_points); } }

        private TextView PointsValueTextView { get { return View.FindViewById<TextView>(Resource.Id.checkout_voucher_points_value); } }

        private TextView SubTotalTextView { get { return View.FindViewById<TextView>(Resource.Id.checkout_voucher_subtotal); } }

        private RelativeLayout VoucherLayout { get { return View.FindViewById<RelativeLayout>(Resource.Id.checkout_voucher_layout); } }

        private TextView VoucherValueTextView { get { return View.FindViewById<TextView>(Resource.Id.checkout_voucher_value); } }

        private TextView VoucherTextView { get { return View.FindViewById<TextView>(Resource.Id.checkout_voucher_text); } }

        private TextView TotalTextView { get { return View.FindViewById<TextView>(Resource.Id.checkout_voucher_total); } }

        private TextView VATTextView { get { return View.FindViewById<TextView>(Resource.Id.checkout_voucher_vat); } }

        private Button InvoiceDetailsButton { get { return View.FindViewById<Button>(Resource.Id.checkout_voucher_invoice_details); } }

        #endregion

        #region Components
        /// <summary>
        /// Created only when the card has vouchers and null otherwise, which is why
        /// SetVoucherSpinner checks it before use.
        /// </summary>
        SpinnerComponent VoucherSpinner { get; set; }

        #endregion

        #region Properties

        /// <summary>
        /// Passed on unchanged to the invoice fragment when the user proceeds.
        /// </summary>
        private StoreObject Store { get; set; }

        /// <summary>
        /// Supplies the vouchers for the spinner and the prizes that decide whether the redeem
        /// checkbox is shown; a null card makes OnViewCreated skip loading.
        /// </summary>
        private CardInformation Card { get; set; }
        #endregion
        #region Constructors
        public StoreCheckoutVoucherFragment(StoreObject store, CardInformation card)
        {
            Store = store;
            Card = card;
        }

        #endregion
        #region Methods

        /// <summary>
        /// Fills the screen from the shared cart after clearing any earlier loyalty discount, then
        /// shows only the discount controls the card can use and attaches the click handlers.
        /// </summary>
        private async void LoadDataAsync()
        {
            RunOnUIThread(() =>
            {
                LoadingComponent.ToggleLoading(true);
            });
            await Task.Run(() =>
            {
                // Runs off the UI thread so the cart call does not block the screen, and the views
                // are only read and written after it completes, so the screen starts from the
                // undiscounted total.
                DroidManager.Instance.CurrentCart.ResetLoyalty();
            });
            RunOnUIThread(() =>
            {
                // Subtotal and total start equal because the reset above removed any discount;
                // both use Portuguese currency formatting.
                string subTotal = UnifiedUtils.GetCurrencyString(DroidManager.Instance.CurrentCart.Total, culture: "pt-PT");
                SubTotalTextView.Text = subTotal;
                TotalTextView.Text = subTotal;
                SubTotalTextView.SetTextColor(DroidManager.Configuration.AppConfig.Color_1);
                TotalTextView.SetTextColor(DroidManager.Configuration.AppConfig.Color_1);
                VATTextView.SetTextColor(DroidManager.Configuration.AppConfig.Color_1);

                SetPoints(true);

                // The ?.Any() == true test treats a null list the same as an empty one, so the
                // section is hidden in both cases.
                if (Card.Vouchers?.Any() == true)
                {
                    InitializeVoucherSpinner();
                    VouchersView.Visibility = ViewStates.Visible;
                }
                else
                {
                    VouchersView.Visibility = ViewStates.Gone;
                }

                if (Card.Prizes?.Any() == true)
                {
                    SetRedeemCheckBox(true);
                    RedeemCheckBox.Visibility = ViewStates.Visible;
                }
                else
                {
                    RedeemCheckBox.Visibility = ViewStates.Gone;
                }

                // Turning off Android state saving stops a recreated view from restoring a checked
                // box that no longer matches the reset cart.
                RedeemCheckBox.SaveEnabled = false;
                // Removing the handler before adding it keeps exactly one subscription per control
                // if this method runs again on the same views.
                RedeemCheckBox.Click -= RedeemCheckBoxClickEvent;
                RedeemCheckBox.Click += RedeemCheckBoxClickEvent;

                InvoiceDetailsButton.Click -= InvoiceDetailsButtonClickEvent;
                InvoiceDetailsButton.Click += InvoiceDetailsButtonClickEvent;

                LoadingComponent.ToggleLoading(false);
            });
        }
        /// <summary>
        /// Shows the points earned by the transaction when enabled, or a gray "-" while a discount
        /// is applied.
        /// </summary>
        private void SetPoints(bool enabled)
        {
            // Without loyalty card information on the cart, the points views are left as they are.
            if (DroidManager.Instance.CurrentCart?.LoyaltyCardInformation == null)
            {
                return;
            }
            if (enabled)
            {
                PointsTextView.SetTextColor(DroidManager.Configuration.AppConfig.FontColor);
                PointsValueTextView.SetTextColor(DroidManager.Configuration.AppConfig.Color_1);
                // A null TransactionPoints is shown as "0" rather than an empty label.
                if (DroidManager.Instance.CurrentCart.LoyaltyCardInformation.TransactionPoints != null)
                {
                    PointsValueTextView.Text = DroidManager.Instance.CurrentCart.LoyaltyCardInformation.TransactionPoints.ToString();
                }
                else
                {
                    PointsValueTextView.Text = "0";
                }
            }
            else
            {
                PointsTextView.SetTextColor(new Color(ContextCompat.GetColor(Context, Resource.Color.Gray)));
                PointsValueTextView.SetTextColor(new Color(ContextCompat.GetColor(Context, Resource.Color.Gray)));
                PointsValueTextView.Text = "-";
            }
        }

        /// <summary>
        /// Builds the two-line checkbox label, with the first line in the font colour and the
        /// second line in the accent colour and light font. When disabled, both lines are gray, the
        /// second line uses its disabled text, and the box cannot be clicked.
        /// </summary>
        private void SetRedeemCheckBox(bool enabled)
        {
            RedeemCheckBox.Enabled = enabled;

            Color enabledRedeemCheckBoxFontColor = enabled ? DroidManager.Configuration.AppConfig.FontColor : new Color(ContextCompat.GetColor(Context, Resource.Color.Gray));
            Color redeemCheckBoxColor = enabled ? DroidManager.Configuration.AppConfig.Color_1 : new Color(ContextCompat.GetColor(Context, Resource.Color.Gray));

            //Highlights and sets the text font for the second string
            string firstString = GetString(Resource.String.checkout_voucher_redeem_checkbox_text_1) + "\n";
            string secondString = enabled ? GetString(Resource.String.checkout_voucher_redeem_checkbox_text_2) : GetString(Resource.String.checkout_voucher_redeem_checkbox_text_2_disabled);
            string fullString = firstString + secondString;
            // Example: if the first line is 5 characters, firstString is 6 with the newline and
            // secondIndex is 6, so the two spans meet without overlapping.
            int secondIndex = fullString.IndexOf(secondString);
            SpannableString spannableString = new SpannableString(fullString);
            // This span covers the newline as well as the first line's text.
            spannableString.SetSpan(new ForegroundColorSpan(enabledRedeemCheckBoxFontColor), start: 0, end: firstString.Length, SpanTypes.ExclusiveExclusive);
            spannableString.SetSpan(new ForegroundColorSpan(redeemCheckBoxColor), start: secondIndex, end: secondIndex + secondString.Length, SpanTypes.ExclusiveExclusive);
            spannableString.SetSpan(Utils.GetTypefaceSpan(ResourcesCompat.GetFont(Activity, Resource.Font.font_light)), start: secondIndex, end: secondIndex + secondString.Length, SpanTypes.ExclusiveExclusive);
            RedeemCheckBox.SetText(spannableString, TextView.BufferType.Spannable);
        }

        /// <summary>
        /// Builds the same label as SetRedeemCheckBox(true) but leaves Enabled unchanged. When
        /// highlighted is true, the first line takes the accent colour Color_1 instead of
        /// FontColor, which marks that points are redeemed.
        /// </summary>
        private void SetHighlightedRedeemCheckBox(bool highlighted)
        {
            Color enabledRedeemCheckBoxFontColor = highlighted ? DroidManager.Configuration.AppConfig.Color_1 : DroidManager.Configuration.AppConfig.FontColor;
            Color redeemCheckBoxColor = DroidManager.Configuration.AppConfig.Color_1;

            //Highlights and sets the text font for the second string
            string firstString = GetString(Resource.String.checkout_voucher_redeem_checkbox_text_1) + "\n";
            string secondString = GetString(Resource.String.checkout_voucher_redeem_checkbox_text_2);
            string fullString = firstString + secondString;
            int secondIndex = fullString.IndexOf(secondString);
            SpannableString spannableString = new SpannableString(fullString);
            spannableString.SetSpan(new ForegroundColorSpan(enabledRedeemCheckBoxFontColor), start: 0, end: firstString.Length, SpanTypes.ExclusiveExclusive);
            spannableString.SetSpan(new ForegroundColorSpan(redeemCheckBoxColor), start: secondIndex, end: secondIndex + secondString.Length, SpanTypes.ExclusiveExclusive);
            spannableString.SetSpan(Utils.GetTypefaceSpan(ResourcesCompat.GetFont(Activity, Resource.Font.font_light)), start: secondIndex, end: secondIndex + secondString.Length, SpanTypes.ExclusiveExclusive);
            RedeemCheckBox.SetText(spannableString, TextView.BufferType.Spannable);
        }

        /// <summary>
        /// Fills the spinner inside the voucher section with the card's vouchers in list order,
        /// which the item-selected handler relies on when it maps a position back to a voucher.
        /// </summary>
        private void InitializeVoucherSpinner()
        {
            VoucherSpinner = new SpinnerComponent(VouchersView, true, false);
            VoucherSpinner.TextLabel = GetString(Resource.String.checkout_voucher_apply);

            // Shows a voucher's Description, and falls back to ToString for any item that is not a
            // Voucher.
            Func<object, string> getter = (query) =>
            {
                Voucher voucher = query as Voucher;
                return voucher != null ? voucher.Description : query.ToString();
            };

            VoucherSpinner.SetItems(Card.Vouchers, getter);
            VoucherSpinner.ItemSelected -= CheckoutVouchersViewItemSelectedEvent;
            VoucherSpinner.ItemSelected += CheckoutVouchersViewItemSelectedEvent;
        }

        private void SetVoucherSpinner(bool enabled)
        {
            if (VoucherSpinner == null)    //Add to avoid crash when event is enabled due to press redeem point, click back then submit the order
            {
                return;
            }
            // Swaps the background between Color_2 and light gray so the disabled state is visible
            // as well as enforced.
            VoucherSpinner.SetContainerViewBackgroundColor(enabled ? DroidManager.Configuration.AppConfig.Color_2 : Utils.LightGrayColor);
            VoucherSpinner.Enabled = enabled;
        }

        /// <summary>
        /// Undoes a voucher: clears the cart's loyalty and hides the discount row. It restores the
        /// points display and the undiscounted total, and re-enables the redeem checkbox.
        /// </summary>
        private async void ResetVouchersAsync()
        {
            RunOnUIThread(() =>
            {
                LoadingComponent.ToggleLoading(true);
            });
            await Task.Run(() =>
            {
                DroidManager.Instance.CurrentCart.ResetLoyalty();
            });
            RunOnUIThread(() =>
            {
                LoadingComponent.ToggleLoading(false);
                VoucherLayout.Visibility = ViewStates.Gone;

                // The checkbox is only re-enabled when prizes exist; otherwise it stays hidden, as
                // LoadDataAsync left it.
                if (Card.Prizes?.Any() == true)
                {
                    SetRedeemCheckBox(true);
                }
                SetPoints(true);

                TotalTextView.Text = UnifiedUtils.GetCurrencyString(DroidManager.Instance.CurrentCart.Total, culture: "pt-PT");
            });
        }

        /// <summary>
        /// Marks one voucher for rebate and applies loyalty to the cart. On success it shows the
        /// discounted total and disables points redemption; on any other result it shows an error.
        /// </summary>
        private async void ApplyVoucherAsync(Voucher voucher)
        {
            RunOnUIThread(() =>
            {
                LoadingComponent.ToggleLoading(true);
            });
            // Starts as None, so if RebateLoyaltyVoucher returns false, ApplyLoyalty is skipped
            // and the failure branch below runs.
            Cart.ValidationResult result = Cart.ValidationResult.None;
            await Task.Run(() =>
            {
                if (DroidManager.Instance.CurrentCart.RebateLoyaltyVoucher(voucher.ID))
                {
                    result = DroidManager.Instance.CurrentCart.ApplyLoyalty();
                }
            });

            if (result != Cart.ValidationResult.Success)
            {
                RunOnUIThread(() =>
                {
                    // Declared before it is assigned so that the button callback can refer to the
                    // same dialog to dismiss it.
                    AlertDialogError errorDialog = null;
                    errorDialog = new AlertDialogError(Activity, GetString(Resource.String.error), GetString(Resource.String.dialog_error_message), null, (sender, args) =>
                    {
                        errorDialog.Dismiss();
                        // Clears the spinner selection so that no voucher appears chosen after the
                        // failure.
                        VoucherSpinner.SelectedIndex = -1;
                    });

                    LoadingComponent.ToggleLoading(false);
                    errorDialog.Show();
                });
                return;
            }

            RunOnUIThread(() =>
            {
                TotalTextView.Text = UnifiedUtils.GetCurrencyString(DroidManager.Instance.CurrentCart.TotalWithDiscount, culture: "pt-PT");
                // The discount is shown with a leading "- " in front of the formatted amount of
                // the cart's DiscountLoyalty.
                VoucherValueTextView.Text = "- " + UnifiedUtils.GetCurrencyString(DroidManager.Instance.CurrentCart.DiscountLoyalty, culture: "pt-PT");
                VoucherTextView.Text = GetString(Resource.String.voucher);

                SetPoints(false);

                VoucherLayout.Visibility = ViewStates.Visible;
                // Disables the redeem checkbox while a voucher is applied, so points cannot be
                // stacked on top of it.
                SetRedeemCheckBox(false);
                LoadingComponent.ToggleLoading(false);
            });
        }

        /// <summary>
        /// Undoes points redemption: clears the cart's loyalty, restores the points and the plain
        /// checkbox label, and re-enables the voucher spinner if vouchers exist. It also resets the
        /// total and hides the discount row.
        /// </summary>
        private async void ResetPointsAsync()
        {
            RunOnUIThread(() =>
            {
                LoadingComponent.ToggleLoading(true);
            });
            await Task.Run(() =>
            {
                DroidManager.Instance.CurrentCart.ResetLoyalty();
            });
            RunOnUIThread(() =>
            {
                LoadingComponent.ToggleLoading(false);
                SetPoints(true);
                SetHighlightedRedeemCheckBox(false);

                if (Card.Vouchers?.Any() == true)
                {
                    SetVoucherSpinner(true);
                }

                TotalTextView.Text = UnifiedUtils.GetCurrencyString(DroidManager.Instance.CurrentCart.Total, culture: "pt-PT");
                VoucherLayout.Visibility = ViewStates.Gone;
            });
        }

        /// <summary>
        /// Marks all prizes for rebate and applies loyalty. On success it highlights the checkbox,
        /// disables the voucher spinner and shows the discount with the number of prizes.
        /// </summary>
        private async void ApplyPointsAsync()
        {
            RunOnUIThread(() =>
            {
                LoadingComponent.ToggleLoading(true);
            });
            Cart.ValidationResult result = Cart.ValidationResult.None;
            await Task.Run(() =>
            {
                if (DroidManager.Instance.CurrentCart.RebateLoyaltyAllPrizes())
                {
                    result = DroidManager.Instance.CurrentCart.ApplyLoyalty();
                }
            });

            if (result != Cart.ValidationResult.Success)
            {
                RunOnUIThread(() =>
                {
                    AlertDialogError errorDialog = null;
                    errorDialog = new AlertDialogError(Activity, GetString(Resource.String.error), GetString(Resource.String.dialog_error_message), null, (sender, args) =>
                    {
                        errorDialog.Dismiss();
                        RedeemCheckBox.Checked = false;
                        // After a failure, the box is unchecked and the cart and views are reset,
                        // so the checkbox does not stay checked with no discount behind it.
                        ResetPointsAsync();
                    });

                    LoadingComponent.ToggleLoading(false);
                    errorDialog.Show();
                });
                return;
            }

            RunOnUIThread(() =>
            {
                SetPoints(false);
                SetHighlightedRedeemCheckBox(true);

                SetVoucherSpinner(false);

                TotalTextView.Text = UnifiedUtils.GetCurrencyString(DroidManager.Instance.CurrentCart.TotalWithDiscount, culture: "pt-PT");
                VoucherValueTextView.Text = "- " + UnifiedUtils.GetCurrencyString(DroidManager.Instance.CurrentCart.DiscountLoyalty, culture: "pt-PT");
                // Example: with 2 prizes to rebate, the label reads the menu text followed by "
                // (2)".
                VoucherTextView.Text = GetString(Resource.String.checkout_free_tuga_resiste_menu) + string.Format(" ({0})", DroidManager.Instance.CurrentCart.LoyaltyPrizesToRebate.Count);
                VoucherLayout.Visibility = ViewStates.Visible;
                LoadingComponent.ToggleLoading(false);
            });
        }


        /// <summary>
        /// Moves on to the invoice step and tells it whether a voucher or points were used, read
        /// from the cart's rebate lists.
        /// </summary>
        private async void ProceedToInvoiceAsync()
        {
            bool usedPoints = DroidManager.Instance.CurrentCart.LoyaltyPrizesToRebate?.Any() == true;
            bool usedVoucher = DroidManager.Instance.CurrentCart.LoyaltyVouchersToRebateArray?.Any() == true;
            // When nothing was applied, the cart still goes through ApplyLoyalty once here, and a
            // failure stops navigation. An applied voucher or points have already been through
            // ApplyLoyalty.
            if (!usedPoints && !usedVoucher)
            {
                RunOnUIThread(() =>
                {
                    LoadingComponent.ToggleLoading(true);
                });
                Cart.ValidationResult result = Cart.ValidationResult.None;
                await Task.Run(() =>
                {
                    result = DroidManager.Instance.CurrentCart.ApplyLoyalty();
                });

                RunOnUIThread(() =>
                {
                    LoadingComponent.ToggleLoading(false);
                });

                if (result != Cart.ValidationResult.Success)
                {
                    new AlertDialogError(Activity, GetString(Resource.String.error), GetString(Resource.String.dialog_error_message), null, null).Show();
                    return;
                }
            }
            RunOnUIThread(() =>
            {
                RequestNavigationTo(new StoreCheckoutInvoiceFragment(Store, usedVoucher, usedPoints));
            });
        }

        #endregion

        #region Event Handlers

        private void InvoiceDetailsButtonClickEvent(object sender, EventArgs e)
        {
            ProceedToInvoiceAsync();
        }
        private void RedeemCheckBoxClickEvent(object sender, EventArgs e)
        {
            // Android toggles the box before raising Click, so Checked already holds the new
            // state: checked applies points, unchecked resets them.
            if ((sender as CheckBox).Checked)
            {
                ApplyPointsAsync();
            }
            else
            {
                ResetPointsAsync();
            }
        }

        private void CheckoutVouchersViewItemSelectedEvent(object sender, EventArgs e)
        {
            AdapterView.ItemSelectedEventArgs eventArgs = (AdapterView.ItemSelectedEventArgs)e;
            // Position 0 is treated as "no voucher", so the later positions are shifted by one.
            // Example: position 2 selects Card.Vouchers[1].
            if (eventArgs.Position == 0)
            {
                ResetVouchersAsync();
            }
            else
            {
                ApplyVoucherAsync(Card.Vouchers[eventArgs.Position - 1]);
            }
        }

        #endregion

        #region Resources Callbacks

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.StoreCheckoutVoucherFragmentLayout, container, false);
            return view;
        }

        public override void OnViewCreated(View view, Android.OS.Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            HookHeaderComponent(GetString(Resource.String.checkout), false, false);
            HeaderComponent.SetSubtitle(GetString(Resource.String.promotions));

            // Without a card there is nothing to offer, so the views keep their layout defaults
            // and no handlers are attached.
            if (Card == null)
            {
                return;
            }

            LoadDataAsync();
        }
        #endregion
    }
}
