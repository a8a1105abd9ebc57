/*
 * Lets the user choose how an order is received and then opens the next screen for that choice.
 * Takeaway and delivery store the choice in the static DeliveryType and call LoadStoresAsync. That
 * method gets the device position and the store list off the UI thread, then opens the store list
 * or shows an error. Points skips store loading and opens the points screen straight away.
 * OnViewCreated wires the three buttons each time the view is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using Android.Views;
using Android.Widget;
using PririFen.Droid.Code.Components;
using RestaurantApp.Model;
using Unified.Droid.Utils;
using static RestaurantApp.Cart;

namespace PririFen.Droid.Code.Order.Fragments
{
    /// <summary>
    /// Order tab: how the order is received, then the stores to order from (or the plates paid with points).
    /// </summary>
    public class OrderFragment : Fragment
    {
        /// <summary>
        /// Each access searches the current View, so these properties work only while the fragment
        /// has a view.
        /// </summary>
        Button TakeawayButton => View.FindViewById<Button>(Resource.Id.order_takeaway);
        Button DeliveryButton => View.FindViewById<Button>(Resource.Id.order_delivery);
        Button PointsButton => View.FindViewById<Button>(Resource.Id.order_points);

        /// <summary>
        /// The delivery type chosen for the current order.
        /// </summary>
        public static DeliveryTypeEnum DeliveryType { get; set; }

        /// <summary>
        /// Runs as async void from the click handlers, so the loading overlay goes on at once and
        /// the rest continues after the background work completes.
        /// </summary>
        async void LoadStoresAsync()
        {
            RunOnUIThread(() => {
                LoadingComponent.ToggleLoading(true);
            });

            // Written inside the background task and read afterwards on the UI thread. It stays
            // null if GetAllStores throws before assigning.
            List<StoreObject> stores = null;

            // The location is set before GetAllStores runs, so it is already in place when the
            // stores are fetched.
            await Task.Run(async () => {
                // Device position, for the distance to each store
                try
                {
                    var location = await Xamarin.Essentials.Geolocation.GetLastKnownLocationAsync();
                    if (location != null)
                    {
                        DroidManager.Instance.SetLocation(new RestaurantApp.GoogleMapPlaceAPI.Location { lat = location.Latitude, lng = location.Longitude });
                    }
                }
                catch (Exception exception)
                {
                    // A denied permission or a failed lookup is only logged, so the store list
                    // still loads without a fresh position.
                    exception.LogException();
                }

                stores = await DroidManager.Instance.GetAllStores(true);
            });

            RunOnUIThread(() => {
                LoadingComponent.ToggleLoading(false);

                // Both a null result and an empty list end here: the error dialog shows and no
                // navigation happens.
                if (stores == null || !stores.Any())
                {
                    new AlertDialogError(Activity, GetString(Resource.String.unavailable), GetString(Resource.String.dialog_unable_to_load_message)).Show();
                    return;
                }

                RequestNavigationTo(new OrderStoresFragment(stores));
            });
        }

        void TakeawayButtonClickEvent(object sender, EventArgs e)
        {
            // Set before loading starts, and static, so the value outlives this fragment and other
            // screens can read it.
            DeliveryType = DeliveryTypeEnum.TakeAway;
            LoadStoresAsync();
        }

        void DeliveryButtonClickEvent(object sender, EventArgs e)
        {
            DeliveryType = DeliveryTypeEnum.Delivery;
            LoadStoresAsync();
        }

        void PointsButtonClickEvent(object sender, EventArgs e)
        {
            // DeliveryType keeps whatever value it had; only the takeaway and delivery paths set
            // it.
            RequestNavigationTo(new OrderPointsFragment());
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.OrderFragmentLayout, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            HookHeaderComponent(GetString(Resource.String.order_title));

            string subtitle = GetString(Resource.String.order_subtitle);
            if (!string.IsNullOrWhiteSpace(subtitle))
            {
                HeaderComponent.SetSubtitle(subtitle);
            }

            EnableFooterComponent(FooterComponent.NavigationItems.Order);

            // A new order: no payment of it has been attempted yet
            StorePaymentMethodsFragment.OrderPaid = false;

            // Removing before adding leaves exactly one handler per button even if OnViewCreated
            // runs again on this instance, so one tap starts one load. Removing a handler that is
            // not attached does nothing.
            TakeawayButton.Click -= TakeawayButtonClickEvent;
            TakeawayButton.Click += TakeawayButtonClickEvent;
            DeliveryButton.Click -= DeliveryButtonClickEvent;
            DeliveryButton.Click += DeliveryButtonClickEvent;
            PointsButton.Click -= PointsButtonClickEvent;
            PointsButton.Click += PointsButtonClickEvent;
        }
    }
}
