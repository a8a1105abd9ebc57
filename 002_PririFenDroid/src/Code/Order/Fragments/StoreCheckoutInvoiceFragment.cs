/*
 * Shows the invoice step of a store checkout. It fills the subtotal, loyalty discount, total and
 * points labels from the manager's current cart, then loads a tax number into an editable field.
 * OnViewCreated draws the labels, wires the payment button and starts LoadTaxNumberAsync, which
 * creates TaxNumberTextField only after a background read finishes. The button handler checks that
 * field and stores a valid tax number on the cart. It then either finishes a zero-total order
 * through FinalizePaymentAsync or opens the payment methods fragment. UsedVoucher and UsedPoints,
 * given at construction, decide how the points and voucher rows look.
 */
using System;
using System.Threading.Tasks;
using Android.OS;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using static PririFen.Droid.Code.Activity;
using PririFen.Droid.Code.Components;
using static RestaurantApp.Cart;
using IxroVex;
using IxroVex.Unified;

namespace PririFen.Droid.Code.Order.Fragments
{
    public class StoreCheckoutInvoiceFragment : Fragment
    {
        /// <summary>
        /// Each of these properties looks the view up again on every access, so they only work
        /// while the fragment's View exists.
        /// </summary>
        private View TaxNumberView => View.FindViewById<View>(Resource.Id.checkout_invoice_fiscal_number);
        private TextFieldComponent TaxNumberTextField;

        private TextView PointsValueTextView => View.FindViewById<TextView>(Resource.Id.checkout_invoice_points_value);
        private TextView PointsTextView => View.FindViewById<TextView>(Resource.Id.checkout_invoice_points);
        private TextView SubTotalTextView => View.FindViewById<TextView>(Resource.Id.checkout_invoice_subtotal);
        private RelativeLayout VoucherLayout => View.FindViewById<RelativeLayout>(Resource.Id.checkout_invoice_voucher_layout);
        private TextView VoucherTextView => View.FindViewById<TextView>(Resource.Id.checkout_invoice_voucher);
        private TextView VoucherValueTextView => View.FindViewById<TextView>(Resource.Id.checkout_invoice_voucher_value);
        private TextView TotalTextView => View.FindViewById<TextView>(Resource.Id.checkout_invoice_total);
        private TextView VATTextView => View.FindViewById<TextView>(Resource.Id.checkout_invoice_vat);
        private Button PaymentMethodsButton => View.FindViewById<Button>(Resource.Id.checkout_invoice_payment_methods);

        private IxroVexManager Manager;
        private RestaurantApp.Model.StoreObject Store;
        /// <summary>
        /// Both flags come from the constructor. In OnViewCreated either one grays out the points
        /// row, and together they choose the label of the voucher row.
        /// </summary>
        private bool UsedVoucher;
        private bool UsedPoints;

        public StoreCheckoutInvoiceFragment(RestaurantApp.Model.StoreObject store, bool usedVoucher, bool usedPoints)
            : base()
        {
            Manager = DroidManager.GetInstance();
            Store = store;
            UsedVoucher = usedVoucher;
            UsedPoints = usedPoints;
        }

        /// <summary>
        /// Shows the loading overlay and reads the loyalty card's Contribuinte value on a worker
        /// thread, only when a user is logged in. Then, on the UI thread, it builds the numeric tax
        /// field and hides the overlay. The click handler reads this field, which stays null until
        /// this UI step runs.
        /// </summary>
        private async void LoadTaxNumberAsync()
        {
            RunOnUIThread(() => LoadingComponent.ToggleLoading(true));
            string taxNumber = null;
            await Task.Run(() =>
            {
                if (Manager.UserLogged)
                {
                    taxNumber = Manager.LoyaltyManager.GetCardInfo().Contribuinte;
                }
            });
            RunOnUIThread(() =>
            {
                TaxNumberTextField = new TextFieldComponent(TaxNumberView, false)
                {
                    TextLabel = GetString(Resource.String.checkout_invoice_tax_info),
                    InputType = InputTypes.ClassNumber,
                };
                // A blank value or the literal "0" leaves the field empty instead of prefilling
                // it.
                if (!string.IsNullOrWhiteSpace(taxNumber) && taxNumber != "0")
                {
                    TaxNumberTextField.Text = taxNumber;
                }
                LoadingComponent.ToggleLoading(false);
            });
        }

        /// <summary>
        /// Places and pays the order on a worker thread; it is reached only when the discounted
        /// total is zero. Any result other than OK or PayedWithPresentialPayCard shows an error
        /// dialog whose close button dismisses it and requests a return navigation. Otherwise a
        /// success dialog is built, with its flag telling whether the presential pay card result
        /// came back, and the cart for the current store is deleted before the dialog is shown.
        /// </summary>
        private async void FinalizePaymentAsync()
        {
            RunOnUIThread(() => LoadingComponent.ToggleLoading(true));
            // Starts as Errors, so the error branch is taken unless the call assigns a success
            // value.
            ValidationResult result = ValidationResult.Errors;
            await Task.Run(() =>
            {
                result = Manager.CurrentCart.OrderAndPayStoreCash(null, 0, DateTime.Now, true);
            });
            H3AlertDialog alertDialog = null;
            if (result != ValidationResult.OK && result != ValidationResult.PayedWithPresentialPayCard)
            {
                alertDialog = new AlertDialogError(this.Activity, GetString(Resource.String.dialog_payment_error_title),
                    GetString(Resource.String.dialog_payment_error_message_no_payment), closeButtonEvent: (c, e) =>
                    {
                        // The lambda captures alertDialog, which is assigned before the dialog is
                        // shown, so it is set by the time the button fires.
                        alertDialog.Dismiss();
                        RequestReturnNavigation(false);
                    });
                RunOnUIThread(() => LoadingComponent.ToggleLoading(false));
                alertDialog.Show();
                return;
            }
            alertDialog = AlertDialogMessage.BuildOrderSuccessDialog(this, result == ValidationResult.PayedWithPresentialPayCard);
            Manager.DeleteCart(Manager.CurrentCart.StoreId);
            RunOnUIThread(() => LoadingComponent.ToggleLoading(false));
            alertDialog.Show();
        }

        /// <summary>
        /// A blank tax number skips validation and leaves the cart's ClientTaxNumber untouched. A
        /// non-blank one must pass the Portuguese tax id check, or a warning dialog stops the flow.
        /// </summary>
        private void CheckoutPaymentMethodsButtonClickEvent(object sender, EventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(TaxNumberTextField.Text))
            {
                if (!UnifiedUtils.ValidatePortugueseTaxId(TaxNumberTextField.Text))
                {
                    AlertDialogMessage alertDialog = new AlertDialogMessage(Activity,
                        GetString(Resource.String.dialog_invalid_tax_number_title),
                        GetString(Resource.String.dialog_invalid_tax_number_message),
                        DroidManager.Configuration.AppConfig.AlertConfig.WarningImageDrawable);
                    alertDialog.Show();
                    return;
                }
                Manager.CurrentCart.ClientTaxNumber = TaxNumberTextField.Text;
            }
            // An exact zero, e.g. a 10.00 order fully covered by discount, needs no payment
            // method, so the order is finalized here; this matches the button text set in
            // OnViewCreated.
            if (Manager.CurrentCart.TotalWithDiscount == 0.0M)
            {
                FinalizePaymentAsync();
                return;
            }
            RequestNavigationTo(new StorePaymentMethodsFragment(Store), addToBackStack: true, transitionAnimation: TransitionAnimation.SlideRight);
        }

        #region UI
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.StoreCheckoutInvoiceFragmentLayout, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            HookHeaderComponent(GetString(Resource.String.checkout), false);
            HeaderComponent.SetSubtitle(GetString(Resource.String.checkout_invoice_tax_info));

            // Without a cart nothing is filled, the button gets no handler and the tax field is
            // never created.
            if (Manager.CurrentCart is null)
            {
                return;
            }

            // E.g. a 2.50 loyalty discount makes the voucher row visible, showing "- " followed by
            // the formatted 2.50.
            if (Manager.CurrentCart.DiscountLoyalty > 0.0M)
            {
                VoucherLayout.Visibility = ViewStates.Visible;
                this.VoucherValueTextView.Text = "- " + UnifiedUtils.GetCurrencyString(Manager.CurrentCart.DiscountLoyalty);
            }
            // Null when the cart has no loyalty card information; the points value then keeps its
            // layout text.
            int? oldLoyaltyCardPoints = Manager.CurrentCart.LoyaltyCardInformation?.TransactionPoints;
            if (UsedVoucher || UsedPoints)
            {
                Android.Graphics.Color color = new Android.Graphics.Color(ContextCompat.GetColor(Context, Resource.Color.Gray));
                PointsTextView.SetTextColor(color);
                PointsValueTextView.SetTextColor(color);
                PointsValueTextView.Text = "-";
            }
            else
            {
                PointsValueTextView.SetTextColor(DroidManager.Configuration.AppConfig.Color_1);
                if (oldLoyaltyCardPoints.HasValue)
                {
                    PointsValueTextView.Text = oldLoyaltyCardPoints.ToString();
                }
            }
            if (UsedVoucher)
            {
                VoucherTextView.Text = GetString(Resource.String.voucher);
            }
            // Runs after the voucher check, so when both flags are set this label wins. E.g. three
            // prizes give the points menu text followed by " (3)".
            if (UsedPoints && Manager.CurrentCart.LoyaltyPrizesToRebate != null)
            {
                VoucherTextView.Text = GetString(Resource.String.checkout_free_tuga_resiste_menu) + " (" + Manager.CurrentCart.LoyaltyPrizesToRebate.Count + ")";
            }
            SubTotalTextView.Text = UnifiedUtils.GetCurrencyString(Manager.CurrentCart.Total);
            TotalTextView.Text = UnifiedUtils.GetCurrencyString(Manager.CurrentCart.TotalWithDiscount);
            SubTotalTextView.SetTextColor(DroidManager.Configuration.AppConfig.Color_1);
            TotalTextView.SetTextColor(DroidManager.Configuration.AppConfig.Color_1);
            VATTextView.SetTextColor(DroidManager.Configuration.AppConfig.Color_1);
            VoucherTextView.SetTextColor(DroidManager.Configuration.AppConfig.Color_1);
            // Removing before adding keeps a single subscription if the view is created again for
            // the same fragment.
            PaymentMethodsButton.Click -= CheckoutPaymentMethodsButtonClickEvent;
            PaymentMethodsButton.Click += CheckoutPaymentMethodsButtonClickEvent;
            if (Manager.CurrentCart.TotalWithDiscount == 0.0M)
            {
                PaymentMethodsButton.Text = GetString(Resource.String.checkout_invoice_finalize_order);
            }
            LoadTaxNumberAsync();
        }
        #endregion
    }
}
