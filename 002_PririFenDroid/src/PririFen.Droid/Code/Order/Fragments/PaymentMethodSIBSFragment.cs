/*
 * Shows the SIBS card-payment page for the current cart inside a WebView and turns what that page
 * does into an order result. Once the view exists, PayWithSIBSAsync asks the cart for validation
 * on a background task. That call either ends the flow at once (no payment needed, or no callback
 * URL) or loads the callback URL into a WebView whose nested client raises success, error and
 * page-loaded events. A success event leads to FinalizeSIBSPayment, which places the order; a
 * page-loaded event injects a message into the form and keeps the screen's bottom margin matched
 * to the soft keyboard.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using RestaurantApp;
using static RestaurantApp.Cart;
using RestaurantApp.Model;
using Unified.Droid.Utils;
using Get = IxroVex;

namespace PririFen.Droid.Code.Order.Fragments
{
    public class PaymentMethodSIBSFragment : Fragment
    {
        private Android.Webkit.WebView SIBSContentView
        {
            get
            {
                return this.View.FindViewById<Android.Webkit.WebView>(Resource.Id.payment_method_sibs_content);
            }
        }

        private PaymentMethodStore PaymentMethod { get; set; }
        private DateTime OrderDateTime { get; set; }

        /// <summary>
        /// Set by the first page-loaded event, so the script injection and the loading hide run
        /// once even though OnPageFinished fires for every page the WebView finishes.
        /// </summary>
        private bool SIBSPageLoaded { get; set; }

        public PaymentMethodSIBSFragment(PaymentMethodStore paymentMethod)
        {
            this.PaymentMethod = paymentMethod;
            this.SIBSPageLoaded = false;
        }

        /// <summary>
        /// Runs the validation on a background task, then picks one of three paths. NoNeedPayment
        /// shows the success dialog and deletes the cart. A blank cart Callback shows an error
        /// dialog that navigates back. Any other result loads Callback in the WebView.
        /// </summary>
        private async void PayWithSIBSAsync()
        {
            ValidationResult result = ValidationResult.Success;

            await Task.Run(() =>
            {
                result = DroidManager.Instance.CurrentCart.GetSibsURLValidation(PaymentMethod, OrderDateTime);
            });

            StorePaymentMethodsFragment.OrderPaid = true;
            if (result.Equals(ValidationResult.NoNeedPayment))
            {
                AlertDialogMessage noPaymentDialog = AlertDialogMessage.BuildOrderSuccessDialog(this, true);

                DroidManager.Instance.DeleteCart(DroidManager.Instance.CurrentCart.StoreId);

                this.RunOnUIThread(() =>
                {
                    LoadingComponent.ToggleLoading(false);
                });
                noPaymentDialog.Show();
                return;
            }
            else if (string.IsNullOrWhiteSpace(DroidManager.Instance.CurrentCart.Callback))
            {
                // Declared as null first so the dismiss lambda can capture the variable and close
                // the same dialog instance it belongs to.
                AlertDialogError? alertDialog = null;
                alertDialog = new AlertDialogError(this.Activity, this.GetString(Resource.String.dialog_sibs_error_title), this.GetString(Resource.String.dialog_sibs_error_message), null, (c, e) =>
                {
                    alertDialog.Dismiss();
                    RequestReturnNavigation(false);
                });

                this.RunOnUIThread(() =>
                {
                    LoadingComponent.ToggleLoading(false);
                });
                alertDialog.Show();
                return;
            }

            this.SIBSContentView.Settings.JavaScriptCanOpenWindowsAutomatically = true;
            this.SIBSContentView.Settings.AllowUniversalAccessFromFileURLs = true;
            this.SIBSContentView.Settings.JavaScriptEnabled = true;

            SIBSWebViewClient client = new SIBSWebViewClient();
            // Handlers are wired before LoadUrl so events from the first page are not missed.
            client.PaymentSuccessful += (c, e) =>
            {
                this.FinalizeSIBSPayment();
            };
            client.PaymentError += (c, e) =>
            {
                AlertDialogError? alertDialog = null;
                alertDialog = new AlertDialogError(this.Activity, this.GetString(Resource.String.dialog_sibs_error_title), this.GetString(Resource.String.dialog_sibs_error_message), null, (q, s) =>
                {
                    alertDialog.Dismiss();
                    RequestReturnNavigation(false);
                });

                this.RunOnUIThread(() =>
                {
                    LoadingComponent.ToggleLoading(false);
                });
                alertDialog.Show();
            };
            client.PageLoaded += (c, e) =>
            {
                if (!this.SIBSPageLoaded)
                {
                    this.SIBSPageLoaded = true;
                    // The script polls every 250 ms until the page's sibsFormLoaded value is
                    // truthy, adds the localized message after the card container, then stops its
                    // own timer.
                    string sibsJS = "var displayMessageHtml = '<div class=\"wpwl-form wpwl-clearfix\">" + this.GetString(Resource.String.sibs_bank_account_data_message) + "</div>';" +
                                     "var append = setInterval(function(){ if (sibsFormLoaded) { " +
                                         "$('div.wpwl-container-card').after(displayMessageHtml); " +
                                         "clearInterval(append); " +
                                     "} }, 250);";
                    this.SIBSContentView.EvaluateJavascript(sibsJS, null);

                    this.RunOnUIThread(() =>
                    {
                        LoadingComponent.ToggleLoading(false);
                    });
                }

                if (this.View is ViewGroup view)
                {
                    // Removing before adding keeps exactly one layout subscription, even though
                    // PageLoaded fires on every finished page.
                    view.ViewTreeObserver.GlobalLayout -= this.ViewTreeObserverGlobalLayoutEvent;
                    view.ViewTreeObserver.GlobalLayout += this.ViewTreeObserverGlobalLayoutEvent;
                }
            };

            this.SIBSContentView.SetWebChromeClient(new Android.Webkit.WebChromeClient());
            this.SIBSContentView.SetWebViewClient(client);
            this.SIBSContentView.LoadUrl(DroidManager.Instance.CurrentCart.Callback);
        }

        /// <summary>
        /// Places the order with the stamped OrderDateTime and a second date 30 days from now. Only
        /// OnGoing counts as success and shows the success dialog after deleting the cart; every
        /// other result shows the payment error dialog and navigates back.
        /// </summary>
        private async void FinalizeSIBSPayment()
        {

            this.RunOnUIThread(() =>
            {
                LoadingComponent.ToggleLoading(true);
            });
            ValidationResult result = ValidationResult.Success;

            await Task.Run(() =>
            {
                result = DroidManager.Instance.CurrentCart.OrderAndPaySibs(this.OrderDateTime, DateTime.Now.AddDays(30));
            });

            H3AlertDialog? alertDialog = null;
            if (result != ValidationResult.OnGoing)
            {
                alertDialog = new AlertDialogError(this.Activity, this.GetString(Resource.String.dialog_payment_error_title), this.GetString(Resource.String.dialog_payment_error_message), null, (c, e) =>
                {
                    alertDialog.Dismiss();
                    RequestReturnNavigation(false);
                });
                this.RunOnUIThread(() =>
                {
                    LoadingComponent.ToggleLoading(false);
                });
                alertDialog.Show();
            }
            else
            {
                alertDialog = AlertDialogMessage.BuildOrderSuccessDialog(this, false);

                DroidManager.Instance.DeleteCart(DroidManager.Instance.CurrentCart.StoreId);

                this.RunOnUIThread(() =>
                {
                    LoadingComponent.ToggleLoading(false);
                });
                alertDialog.Show();
            }
        }

        /// <summary>
        /// Pushes the first child of the root up by the keyboard height through its RelativeLayout
        /// bottom margin. It writes the layout params only when the value changes, which avoids
        /// another layout pass for each global layout event.
        /// </summary>
        private void ViewTreeObserverGlobalLayoutEvent(object sender, EventArgs e)
        {
            ViewGroup? view = this.View as ViewGroup;
            if (view == null)
                return;

            // Get controller screen
            View? screenView = view.GetChildAt(0);
            RelativeLayout.LayoutParams? layoutParams = screenView?.LayoutParameters as RelativeLayout.LayoutParams;

            // Get keyboard height
            Android.Graphics.Rect r = new Android.Graphics.Rect();
            this.Activity.Window.DecorView.GetWindowVisibleDisplayFrame(r);

            // Full screen height minus the bottom of the visible frame. For example, 1920 - 1100
            // gives 820 while the keyboard is open, and 0 when it is closed. Negative values are
            // clamped to 0.
            int bottomMargin = ScreenUtils.ScreenFullHeight.Value - r.Bottom;

            if (bottomMargin < 0)
                bottomMargin = 0;

            if (layoutParams.BottomMargin != bottomMargin)
            {
                // Apply margin
                layoutParams.BottomMargin = bottomMargin;
                screenView.LayoutParameters = layoutParams;
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.PaymentMethodSIBSFragmentLayout, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Does nothing while the activity is clearing its stack, so no payment starts on a
            // screen that is being torn down.
            if (this.Activity.ClearingStack)
                return;

            HookHeaderComponent(this.GetString(Resource.String.checkout), false, false);
            this.HeaderComponent.SetSubtitle(this.GetString(Resource.String.payment_methods));

            // Stamped once per view creation and shared by the validation and order calls, so both
            // use the same order time.
            this.OrderDateTime = DateTime.Now;

            // Payment starts only for a cart that exists and has at least one line. Otherwise
            // nothing loads and the loading indicator is never shown.
            if (DroidManager.Instance.CurrentCart != null && DroidManager.Instance.CurrentCart.Lines != null && DroidManager.Instance.CurrentCart.Lines.Count > 0)
            {
                LoadingComponent.ToggleLoading(true);
                this.PayWithSIBSAsync();
            }
        }

        /// <summary>
        /// Translates WebView navigation and load callbacks into the three events the fragment
        /// subscribes to.
        /// </summary>
        private class SIBSWebViewClient : Android.Webkit.WebViewClient
        {
            public event EventHandler PageLoaded;
            public event EventHandler PaymentError;
            public event EventHandler PaymentSuccessful;

            public SIBSWebViewClient()
                : base()
            {
            }

            public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, Android.Webkit.IWebResourceRequest request)
            {
                // Any navigation whose last path segment contains CONFIRMSIBS, in any case, counts
                // as success. After raising the event, all handlers are cleared so later loads or
                // errors from the page cannot fire them again. Returning true stops the WebView
                // from loading that URL; returning false lets it load normally.
                if (request.Url.LastPathSegment?.ToUpperInvariant().Contains("CONFIRMSIBS") == true)
                {
                    // Payment succeded
                    this.PaymentSuccessful?.Invoke(this, EventArgs.Empty);

                    this.PageLoaded = null;
                    this.PaymentError = null;
                    this.PaymentSuccessful = null;

                    return true;
                }

                return false;
            }

            public override void OnReceivedError(Android.Webkit.WebView view, Android.Webkit.IWebResourceRequest request, Android.Webkit.WebResourceError error)
            {
                // Only failures of the main document count as payment errors; failing subresources
                // such as images or scripts are ignored.
                if (request.IsForMainFrame)
                    this.PaymentError?.Invoke(this, EventArgs.Empty);
                base.OnReceivedError(view, request, error);
            }

            public override void OnReceivedSslError(Android.Webkit.WebView view, Android.Webkit.SslErrorHandler handler, Android.Net.Http.SslError error)
            {
                // Any SSL error raises a payment error, then the base handler runs.
                this.PaymentError?.Invoke(this, EventArgs.Empty);
                base.OnReceivedSslError(view, handler, error);
            }

            public override void OnPageFinished(Android.Webkit.WebView view, string url)
            {
                this.PageLoaded?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
