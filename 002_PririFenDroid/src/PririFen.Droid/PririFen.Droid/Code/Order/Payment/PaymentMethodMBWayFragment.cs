/*
 * Collects a phone number and pays the current cart with MB WAY. OnViewCreated sets the header,
 * puts the logged-in user's number in the checkbox label and builds the other-number field with a
 * +351 prefix. A payment tap uses the profile number when the checkbox is checked and the typed
 * number otherwise, and stops silently if the Portuguese number check fails. MBWayPayAsync then
 * orders and pays on a background task. It either deletes the cart and shows a success dialog, or
 * shows an error dialog that navigates back.
 */
using System;
using System.Threading.Tasks;
using IxroVex;
using IxroVex.Unified;
using Android.OS;
using Android.App;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using PririFen.Droid.Code.Components;
using PririFen.Droid.Code.Order.Fragments;
using RestaurantApp;
using static RestaurantApp.Cart;
using RestaurantApp.Model;
using Android.Provider;
using Android.Content;

namespace PririFen.Droid.Code.Order.Payment
{
    /// <summary>
    /// PaymentMethodMBWayFragment.
    /// </summary>
    public class PaymentMethodMBWayFragment : Fragment
    {
        /// <summary>
        /// UseAppNumberCheckBox.
        /// </summary>
        CheckBox UseAppNumberCheckBox => View.FindViewById<CheckBox>(Resource.Id.payment_method_mbway_use_app_number);
        /// <summary>
        /// OtherNumberTextField.
        /// </summary>
        TextFieldComponent OtherNumberTextField;
        /// <summary>
        /// PaymentButton.
        /// </summary>
        Button PaymentButton => View.FindViewById<Button>(Resource.Id.payment_method_mbway_payment);

        /// <summary>
        /// Manager.
        /// </summary>
        IxroVexManager Manager;
        /// <summary>
        /// PaymentMethod.
        /// </summary>
        PaymentMethodStore PaymentMethod;


        /// <summary>
        /// Leaves PaymentMethod null; only the other constructor sets it.
        /// </summary>
        public PaymentMethodMBWayFragment()
        {
            Manager = DroidManager.GetInstance();
        }
        /// <summary>
        /// Constructor.
        /// </summary>
        public PaymentMethodMBWayFragment(PaymentMethodStore paymentMethod)
        {
            PaymentMethod = paymentMethod;
            Manager = DroidManager.GetInstance();
        }

        // Payment
        async void MBWayPayAsync(string phoneNumber)
        {
            RunOnUIThread(() => {
                LoadingComponent.ToggleLoading(true);
            });


            // 0 is the enum's default value, and the background call overwrites it.
            ValidationResult result = 0;
            await Task.Run(() => {
                result = Manager.CurrentCart.OrderAndPayMBWAY(PaymentMethod, phoneNumber, DateTime.Now);
            });

            // The flag is set before the result is checked, so it is also true after an error.
            StorePaymentMethodsFragment.OrderPaid = true;


            H3AlertDialog alertDialog = null;
            // A paid order whose confirmation failed counts as success, and the success dialog
            // receives a flag for that case.
            if (result != ValidationResult.Ok && result != ValidationResult.PaymentOrderPaidButFailedToConfirm)
            {
                // Error.
                alertDialog = new AlertDialogError(Activity, GetString(Resource.String.dialog_payment_error_title), GetString(Resource.String.dialog_payment_error_message), null, (object c, EventArgs e) => {
                    alertDialog.Dismiss();
                    // Dismissing the error navigates back with false.
                    RequestReturnNavigation(false);
                });
                RunOnUIThread(() => {
                    LoadingComponent.ToggleLoading(false);
                });
                alertDialog.Show();
            }
            else
            {
                // Success.
                // Show order successful Dialog
                alertDialog = AlertDialogMessage.BuildOrderSuccessDialog(this, result == ValidationResult.PaymentOrderPaidButFailedToConfirm);

                // The cart is deleted by its store ID only on the success path.
                Manager.DeleteCart(Manager.CurrentCart.StoreId);
                RunOnUIThread(() => {
                    LoadingComponent.ToggleLoading(false);
                });
                alertDialog.Show();
            }

        }




        // Events
        void PaymentButtonClickEvent(object sender, EventArgs e)
        {
            string phoneNumber;

            // Get Phone Number
            if(UseAppNumberCheckBox.Checked)
            {
                // This is null when there is no profile, and validation then decides.
                phoneNumber = Manager.GetUserProfile()?.PhoneNumber;
            }
            else
            {
                // Reads whatever is typed in the other-number field.
                phoneNumber = OtherNumberTextField.Text;
            }
            // Validate Phone Number
            if (!UnifiedUtils.ValidatePortuguesePhoneNumber(phoneNumber))
                return;



            MBWayPayAsync(phoneNumber);
        }



        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.PaymentMethodMBWayFragmentLayout, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            HookHeaderComponent(GetString(Resource.String.checkout), false, false);
            HeaderComponent.SetSubtitle(GetString(Resource.String.payment_methods));



            // Set Text
            string phoneNumber = "";
            // Without a logged-in user, the label is formatted with an empty number.
            if (Manager.UserLogged)
            {
                phoneNumber = Manager.GetUserProfile()?.PhoneNumber;
            }
            UseAppNumberCheckBox.Text = string.Format(GetString(Resource.String.payment_method_mbway_use_app_number_checkbox_text), phoneNumber);

            // The field uses phone input and shows +351 as its prefix.
            OtherNumberTextField = new TextFieldComponent(View.FindViewById(Resource.Id.payment_method_mbway_other_number), false, false)
            {
                TextLabel = GetString(Resource.String.payment_method_mbway_use_other_number),
                TextPrefix = "+351",
                InputType = Android.Text.InputTypes.ClassPhone
            };


            // Removing the handler first keeps one subscription if the view is created again.
            PaymentButton.Click -= PaymentButtonClickEvent;
            PaymentButton.Click += PaymentButtonClickEvent;
        }
    }
}
