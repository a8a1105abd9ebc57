/*
 * Lists the store's card and MB Way payment options as tappable cards and sends a tap to the
 * matching payment fragment. ApplyPaymentMethods filters and orders the store's methods, and
 * CreatePaymentMethodView inflates one card per method, tagging its button with the method type
 * id. The click handler looks that id up again in Store.PaymentMethods to choose the SIBS or MB
 * Way fragment. If no method passes the filter, an error dialog sends the user back.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using PririFen.Droid.Code.Components;
using PririFen.Droid.Code.Order.Payment;
using RestaurantApp;
using RestaurantApp.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using Unified.Droid.Utils;

namespace PririFen.Droid.Code.Order.Fragments
{
    public class StorePaymentMethodsFragment : Fragment
    {
        #region View Utilities

        private LinearLayout PaymentMethodsContainer { get { return View.FindViewById<LinearLayout>(Resource.Id.store_payment_methods_container); } }

        #endregion

        #region Properties

        public static bool OrderPaid { get; set; } = false;

        private StoreObject Store { get; set; }

        #endregion

        #region Constructors

        public StorePaymentMethodsFragment(StoreObject store)
        {
            Store = store;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Rebuilds the list from scratch, so calling it again replaces the earlier cards instead
        /// of adding more.
        /// </summary>
        private void ApplyPaymentMethods()
        {
            AlertDialogError alertDialog;

            PaymentMethodsContainer.RemoveAllViews();

            // Only method type ids 7, 1 and 20 are kept; every other store method is ignored on
            // this screen.
            List<PaymentMethodStore> paymentMethods = Store.PaymentMethods.Where(query => query.MethodTypeId == 7 || query.MethodTypeId == 1 || query.MethodTypeId == 20 /*7-SIBS, 1-MBWAY*/).ToList();
            if (paymentMethods.Any(query => query.MethodTypeId == 20))  //Prefer MBWayPOST instead of MBWay
            {
                // Only the first id-1 entry is removed, and only when an id-20 entry is present.
                PaymentMethodStore paymentMethod = paymentMethods.FirstOrDefault(query => query.MethodTypeId == 1);
                if (paymentMethod != null)
                {
                    paymentMethods.Remove(paymentMethod);
                }
            }

            // Reversing the list shows the matching methods in the opposite order from
            // Store.PaymentMethods.
            paymentMethods.Reverse();

            if (!paymentMethods.Any())
            {
                alertDialog = null;
                // Dismissing the dialog also navigates back, because this screen has nothing to
                // offer without a payment method.
                alertDialog = new AlertDialogError(Activity, GetString(Resource.String.store_payment_methods_dialog_error_title), GetString(Resource.String.store_payment_methods_dialog_error_message), null, (sender, args) =>
                {
                    alertDialog.Dismiss();
                    RequestReturnNavigation();
                });
                alertDialog.Show();
                return;
            }

            // Each added card sits 0.2 lower than the one before, so the cards get elevations of
            // 6, 5.8, 5.6 and so on. The step is only taken for views that were actually added, so
            // skipped methods leave no gap.
            double elevation = 6d;
            foreach (PaymentMethodStore paymentMethod in paymentMethods)
            {
                View paymentMethodView = CreatePaymentMethodView(paymentMethod, elevation);
                if (paymentMethodView != null)
                {
                    PaymentMethodsContainer.AddView(paymentMethodView);
                    elevation -= 0.2;
                }
            }
        }

        /// <summary>
        /// Inflates one payment card with its title, optional description, brand images and a
        /// button whose Tag carries the method type id. It returns null for method types it has no
        /// content for.
        /// </summary>
        private View CreatePaymentMethodView(PaymentMethodStore paymentMethod, double elevation)
        {
            View view = LayoutInflater.Inflate(Resource.Layout.StorePaymentMethodsItemTemplate, null, false);
            TextView titleTextView = view.FindViewById<TextView>(Resource.Id.store_payment_method_title);
            TextView descriptionTextView = view.FindViewById<TextView>(Resource.Id.store_payment_method_observations);
            LinearLayout imagesContainer = view.FindViewById<LinearLayout>(Resource.Id.store_payment_method_images_container);
            Button paymentButton = view.FindViewById<Button>(Resource.Id.store_payment_method_button);

            string title = null, description = null;
            List<int> identifiers = null;
            switch (paymentMethod.MethodType)
            {
                case PaymentMethodStore.PayMethodType.CreditCardSIBS:
                    title = GetString(Resource.String.store_payment_methods_credit_card);
                    description = GetString(Resource.String.store_payment_methods_credit_card_observations);
                    identifiers = new List<int>() { Resource.Drawable.master_card, Resource.Drawable.visa };
                    break;
                case PaymentMethodStore.PayMethodType.MBWay:
                case PaymentMethodStore.PayMethodType.MBWaySIBS:
                    title = "MB Way";
                    identifiers = new List<int>() { Resource.Drawable.mbway };
                    break;
                default:
                    // A method that passed the id filter but has another MethodType produces no
                    // card, and ApplyPaymentMethods skips it.
                    return null;
            }

            //Clear previous identifiers
            imagesContainer.RemoveAllViews();
            if (identifiers != null)
            {
                foreach (int identifier in identifiers)
                {
                    ImageView identifierImage = new ImageView(Context);
                    identifierImage.SetScaleType(ImageView.ScaleType.FitCenter);
                    identifierImage.SetImageResource(identifier);
                    // Each brand image is 50 by 36 with a 5 left margin, sizes converted to pixels
                    // through ScreenUtils.GetPixels.
                    var identifierLayoutParams = new LinearLayout.LayoutParams((int)ScreenUtils.GetPixels(50), (int)ScreenUtils.GetPixels(36));
                    identifierLayoutParams.LeftMargin = (int)ScreenUtils.GetPixels(5);
                    identifierImage.LayoutParameters = identifierLayoutParams;
                    imagesContainer.AddView(identifierImage);
                }
            }

            paymentButton.Tag = paymentMethod.MethodTypeId;
            view.Elevation = (float)ScreenUtils.GetPixels(elevation);
            titleTextView.Text = title;
            // MB Way sets no description, so its observations line is hidden.
            if (string.IsNullOrWhiteSpace(description))
            {
                descriptionTextView.Visibility = ViewStates.Gone;
            }
            else
            {
                descriptionTextView.Text = description;
                descriptionTextView.Visibility = ViewStates.Visible;
            }
            paymentButton.Click += PaymentMethodButtonClickEvent;
            view.SetBackgroundColor(DroidManager.Configuration.AppConfig.Color_2);

            return view;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Reads the method type id back from the tapped button and finds the first store method
        /// with that id. Types outside the handled cases do nothing.
        /// </summary>
        private void PaymentMethodButtonClickEvent(object sender, EventArgs e)
        {
            int? methodTypeID = (int)(sender as Button)?.Tag;
            if (methodTypeID == null)
            {
                return;
            }
            PaymentMethodStore paymentMethod = Store.PaymentMethods.FirstOrDefault(query => query.MethodTypeId == methodTypeID);
            if (paymentMethod == null)
            {
                return;
            }
            switch (paymentMethod.MethodType)
            {
                case PaymentMethodStore.PayMethodType.MultibancoSIBS:
                case PaymentMethodStore.PayMethodType.MBWaveSIBS:
                case PaymentMethodStore.PayMethodType.CreditCardSIBS:
                    // Multibanco, MB Wave and credit card all go through SIBS and share one
                    // fragment.
                    RequestNavigationTo(new PaymentMethodSIBSFragment(paymentMethod));
                    break;
                case PaymentMethodStore.PayMethodType.MBWay:
                case PaymentMethodStore.PayMethodType.MBWaySIBS:
                    RequestNavigationTo(new PaymentMethodMBWayFragment(paymentMethod));
                    break;
            }
        }
        #endregion

        #region Resources Callbacks

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.StorePaymentMethodsFragmentLayout, container, false);
            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            HookHeaderComponent(GetString(Resource.String.checkout), false, false);
            HeaderComponent.SetSubtitle(GetString(Resource.String.payment_methods));
            ApplyPaymentMethods();
        }
        #endregion
    }
}
