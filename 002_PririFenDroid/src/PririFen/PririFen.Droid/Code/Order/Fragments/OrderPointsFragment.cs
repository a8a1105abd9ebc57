/*
 * Shows the loyalty prizes that can be redeemed with card points as a horizontal list, with a
 * total of the points chosen so far. OnViewCreated wires the header buttons and starts
 * LoadDataAsync, which reads the points balance and the prize list on a worker thread. It then
 * either shows an error dialog that navigates back or builds the PrizeAdapter through ApplyData.
 * The adapter styles each card by the prize's external reference and by its active or sold-off
 * state, and only active cards open PointsProductFragment when tapped. UpdateTotal reads the prize
 * selection kept on the shared manager, so OnStart runs it again to pick up any change to that
 * selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android;
using Android.Content;
using Android.OS;
using AndroidX.RecyclerView.Widget;
using Android.Views;
using Android.Widget;
using Unified.Droid;
using Unified.Droid.Utils;
using IxroVex;

using ScaleType = Android.Widget.ImageView.ScaleType;
using RestaurantApp;
using Java.Lang;


namespace PririFen.Droid.Code.Order.Fragments
{
    public class OrderPointsFragment : Fragment
    {
        #region UI Mapping

        // List
        private RecyclerView PrizessRecyclerView => View.FindViewById<RecyclerView>(Resource.Id.prizes_list);
        /// <summary>
        /// Each of these looks its view up again on every access through View, so they work only
        /// once OnCreateView has returned a view.
        /// </summary>
        private ImageButton PrizeBackButton => View.FindViewById<ImageButton>(Resource.Id.prize_header_back);
        private RelativeLayout PrizeGoCheckOutLayout => View.FindViewById<RelativeLayout>(Resource.Id.points_product_go_checkout);
        private TextView TotalPointsTextView => View.FindViewById<TextView>(Resource.Id.points_product_total);
        private Button PrizeGoCheckOutButton => View.FindViewById<Button>(Resource.Id.points_product_add_button);

        #endregion

        #region Models

        /// <summary>
        /// External reference values that OnBindViewHolder compares with a prize's
        /// ExternalReference to pick its plate and signature drawables. A prize matching none of
        /// them keeps whatever images its recycled holder last showed.
        /// </summary>
        public static class PlateType
        {
            public const string AkaCorleone = "27937";
            public const string GoncaloMar = "27938";
            public const string MarioBelem = "27939";
            public const string KruellaDenfer = "27940";
        }

        #endregion

        #region Properties
        /// <summary>
        /// Every use casts this to RestaurantApp.Manager to reach the loyalty data and the prize
        /// selection.
        /// </summary>
        private IxroVex.IxroVexManager Manager { get; set; }
        private List<PrizeResponse>? Prizes { get; set; }
        private RecyclerView.Adapter PrizesRecyclerViewAdapter { get; set; }
        /// <summary>
        /// Stays null when no balance could be read, which LoadDataAsync treats as a load failure.
        /// </summary>
        private int? CardPoints { get; set; }

        #endregion

        #region Constructors

        public OrderPointsFragment() : base()
        {
            Manager = DroidManager.GetInstance();
        }

        #endregion

        #region Loading Data

        /// <summary>
        /// Fire-and-forget: the caller does not wait, and the UI is updated through RunOnUIThread
        /// after the background work completes.
        /// </summary>
        private async void LoadDataAsync()
        {
            RunOnUIThread(() => { LoadingComponent.ToggleLoading(showLoading: true); });

            // Both loyalty calls run off the UI thread. If LoyaltyManager is null, both values
            // stay null and the error branch below is taken.
            await System.Threading.Tasks.Task.Run(() =>
            {
                CardPoints = ((RestaurantApp.Manager)Manager).LoyaltyManager?.Getpoints();
                Prizes = ((RestaurantApp.Manager)Manager).LoyaltyManager?.GetReferenceAvailablePrizes();
            });


            RunOnUIThread(() =>
            {
                // Fails when there is no balance, or the prize list is null or empty. The loader
                // is hidden before the dialog so the two do not overlap.
                if (!CardPoints.HasValue ||
                    Prizes == null ||
                        !Prizes.Any())
                {
                    LoadingComponent.ToggleLoading(showLoading: false);

                    // Declared before it is assigned so the button callback can capture the
                    // variable and dismiss this same dialog.
                    AlertDialogError alertDialog = null;
                    alertDialog = new AlertDialogError(this.Activity, GetString(Resource.String.unavailable), GetString(Resource.String.dialog_unable_to_load_message), null, (c, e) =>
                    {
                        alertDialog.Dismiss();
                        RequestReturnNavigation(false);
                    });
                    alertDialog.Show();
                    return;

                }

                // The adapter is built before the loader is hidden, so the list and total appear
                // as the spinner goes away.
                ApplyData();
                LoadingComponent.ToggleLoading(showLoading: false);

            });
        }

        private void ApplyData()
        {
            // A new adapter is created for every load, and it shares this fragment's Prizes list.
            this.PrizesRecyclerViewAdapter = new PrizeAdapter(this.Activity, PrizeButtonClickEvent)
            {
                Prizes = this.Prizes
            };

            this.PrizessRecyclerView.SetLayoutManager(new LinearLayoutManager(Context, LinearLayoutManager.Horizontal, false));
            this.PrizessRecyclerView.SetAdapter(this.PrizesRecyclerViewAdapter);

            // Runs after Prizes is set, so the selected quantities can be priced against the
            // loaded prizes.
            UpdateTotal();
        }


        private void UpdateTotal()
        {
            int pointsToSpend = 0;

            // The selection maps a prize code to a quantity. The checkout bar is shown only when
            // at least one entry exists.
            if (((RestaurantApp.Manager)Manager).LoyaltyPrizesSelect?.Any() == true)
            {
                PrizeGoCheckOutLayout.Visibility = ViewStates.Visible;
                // The ?? binds after the multiplication, so a code not found in Prizes, or a null
                // Prizes, adds 0. Example: {5: 2, 7: 1} with prizes 5 = 100 and 7 = 250 points
                // gives 2*100 + 1*250 = 450.
                pointsToSpend = ((RestaurantApp.Manager)Manager).LoyaltyPrizesSelect.Sum(entry =>
                                                                                         entry.Value *
                                                                                         Prizes?.FirstOrDefault(prize =>
                                                                                                                    prize.Code == entry.Key)?.Points ?? 0);
            }
            else
            {
                PrizeGoCheckOutLayout.Visibility = ViewStates.Gone;
            }

            // Shows balance over points to spend, e.g. "1200/450". A null CardPoints leaves the
            // part before the slash empty.
            TotalPointsTextView.Text = $"{CardPoints}/{pointsToSpend}";
        }

        #endregion

        #region Events


        private void PrizeButtonClickEvent(object sender, EventArgs e)
        {
            // Reads the prize code that OnBindViewHolder stored in the button's Tag and converts
            // it back to a long.
            var selectedId = (long?)(long)((sender as Button)?.Tag);
            var selectedPrize = Prizes.Where(x => x.Code == selectedId).FirstOrDefault();
            if (selectedPrize != null)
            {
                // The full list is passed along with the chosen prize.
                RequestNavigationTo(new PointsProductFragment(selectedPrize, Prizes));
            }

        }

        private void PrizeBackButtonClickEvent(object sender, EventArgs e)
        {
            RequestReturnNavigation(false);
        }

        private void PrizeGoCheckOutButtonClickEvent(object sender, EventArgs e)
        {
            RequestNavigationTo(new StoreCheckoutPointsProductFragment(Prizes));
        }

        #endregion

        #region Overrides

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.OrderPointsFragmentLayout, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            HookHeaderComponent(GetString(Resource.String.order_points));


            // Removing before adding keeps a single subscription if this runs again against the
            // same button views.
            PrizeBackButton.Click -= PrizeBackButtonClickEvent;
            PrizeBackButton.Click += PrizeBackButtonClickEvent;
            PrizeGoCheckOutButton.Click -= PrizeGoCheckOutButtonClickEvent;
            PrizeGoCheckOutButton.Click += PrizeGoCheckOutButtonClickEvent;

            // Called last, after the header and button handlers are in place.
            LoadDataAsync();
        }
        public override void OnStart()
        {
            base.OnStart();
            // If this runs before loading finishes, Prizes is still null, so every selected entry
            // counts as 0.
            UpdateTotal();
        }
        #endregion

        #region Recycler View Adapter

        /// <summary>
        /// Binds PrizeResponse items to PrizeViewHolder cards. It reads its list through Prizes,
        /// which ApplyData assigns after construction.
        /// </summary>
        private class PrizeAdapter : RecyclerView.Adapter
        {
            public List<PrizeResponse>? Prizes { get; set; }
            private Android.App.Activity Activity { get; set; }

            /// <summary>
            /// Held as an event so each bound button can be unsubscribed and subscribed with the
            /// same handler instance.
            /// </summary>
            private event EventHandler PrizeButtonClick;

            public PrizeAdapter(Android.App.Activity activity, EventHandler prizeButtonClick)
                : base()
            {
                this.Activity = activity;
                this.PrizeButtonClick = prizeButtonClick;
            }

            /// <summary>
            /// An unset list yields no items rather than an exception.
            /// </summary>
            public override int ItemCount => Prizes?.Count ?? 0;

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                var prize = Prizes?.ElementAtOrDefault(position);
                var viewHolder = (PrizeViewHolder)holder;

                switch (prize.ExternalReference)
                {
                    case PlateType.AkaCorleone:
                        viewHolder.PrizeImage.SetImageResource(Resource.Drawable.prato_aka);
                        viewHolder.PrizeImageSign.SetImageResource(Resource.Drawable.assinatura_aka);
                        break;
                    case PlateType.GoncaloMar:
                        viewHolder.PrizeImage.SetImageResource(Resource.Drawable.prato_mar);
                        viewHolder.PrizeImageSign.SetImageResource(Resource.Drawable.assinatura_mar);
                        break;
                    case PlateType.MarioBelem:
                        viewHolder.PrizeImage.SetImageResource(Resource.Drawable.prato_belem);
                        viewHolder.PrizeImageSign.SetImageResource(Resource.Drawable.assinatura_belem);
                        break;
                    case PlateType.KruellaDenfer:
                        viewHolder.PrizeImage.SetImageResource(Resource.Drawable.prato_kruella);
                        viewHolder.PrizeImageSign.SetImageResource(Resource.Drawable.assinatura_kruella);
                        break;
                }
                viewHolder.PrizeName.Text = prize?.Reference?.ToUpperInvariant() ?? "";
                viewHolder.PrizeButton.Tag = prize != null ? (Java.Lang.Object)prize.Code : null;
                // Holders are recycled, so the handler from an earlier binding is removed first.
                // Only the active branch adds it back, which leaves sold-off and disabled cards
                // with no click handler.
                viewHolder.PrizeButton.Click -= PrizeButtonClick;

                // Active is checked first, so a prize flagged both active and sold off is shown as
                // active. Anything neither active nor sold off falls to the last branch.
                if (prize?.isActive == true)
                {
                    viewHolder.PrizeImageSign.SetColorFilter(DroidManager.Configuration.AppConfig.Color_1);

                    viewHolder.PrizeButton.Enabled = true;
                    viewHolder.PrizeButton.Text = this.Activity.GetString(Resource.String.plates_button_active);
                    // The background drawable is set again here because the other branches tint it
                    // gray, and this holder may have come from one of them.
                    viewHolder.PrizeButton.SetBackgroundResource(Resource.Drawable.button_selector_blue);
                    viewHolder.PrizeButton.Background.ClearColorFilter();
                    // The prize's points are placed into the localized points format string.
                    viewHolder.PrizePrice.Text = string.Format(this.Activity.GetString(Resource.String.plates_prize_points), (prize != null) ? prize.Points.ToString() : "");
                    viewHolder.PrizePrice.SetTextColor(DroidManager.Configuration.AppConfig.Color_1);
                    viewHolder.PrizeLinearLayout.SetBackgroundResource(Resource.Drawable.rectangle_rounded_white);

                    viewHolder.PrizeButton.Click += PrizeButtonClick;
                }
                else if (prize?.isSoldOff == true)
                {
                    // Sold-off cards are grayed out, disabled, and show "-" in place of a price.
                    viewHolder.PrizeImageSign.SetColorFilter(Utils.GrayColor);

                    viewHolder.PrizeButton.Enabled = false;
                    viewHolder.PrizeButton.Text = this.Activity.GetString(Resource.String.plates_button_soldoff);
                    viewHolder.PrizeButton.Background.SetTint(Utils.GrayColor);
                    viewHolder.PrizePrice.Text = "-";
                    viewHolder.PrizePrice.SetTextColor(Utils.GrayColor);
                    viewHolder.PrizeLinearLayout.SetBackgroundResource(Resource.Drawable.rectangle_rounded_light_gray);
                }
                else
                {
                    // The remaining state uses the same gray styling as sold off, but with the
                    // "disable" button label.
                    viewHolder.PrizeImageSign.SetColorFilter(Utils.GrayColor);

                    viewHolder.PrizeButton.Enabled = false;
                    viewHolder.PrizeButton.Text = this.Activity.GetString(Resource.String.plates_button_disable);
                    viewHolder.PrizeButton.Background.SetTint(Utils.GrayColor);
                    viewHolder.PrizePrice.Text = "-";
                    viewHolder.PrizePrice.SetTextColor(Utils.GrayColor);
                    viewHolder.PrizeLinearLayout.SetBackgroundResource(Resource.Drawable.rectangle_rounded_light_gray);
                }

                var lp = (RecyclerView.LayoutParams)viewHolder.PrizeLinearLayout.LayoutParameters;
                // Each card is as wide as the screen minus the 70 passed to ScreenUtils.GetPixels,
                // so part of the next card stays visible in the horizontal list.
                lp.Width = (int)ScreenUtils.ScreenFullWidth - (int)ScreenUtils.GetPixels(70);
                viewHolder.PrizeLinearLayout.LayoutParameters = lp;
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                // Inflated against the parent for layout parameters but not attached, as
                // RecyclerView attaches the view itself.
                return new PrizeViewHolder(
                    LayoutInflater.From(parent.Context).Inflate(Resource.Layout.OrderPointsProductItemTemplate, parent, false)
                    );
            }
        }

        /// <summary>
        /// Looks up a card's child views once when the holder is created, so binding does not
        /// search the view tree again.
        /// </summary>
        private class PrizeViewHolder : RecyclerView.ViewHolder
        {
            public ImageView PrizeImage { get; set; }
            public ImageView PrizeImageSign { get; set; }
            public TextView PrizeName { get; set; }
            public TextView PrizePrice { get; set; }
            public Button PrizeButton { get; set; }
            public LinearLayout PrizeLinearLayout { get; set; }
            public PrizeViewHolder(View itemView) : base(itemView)
            {
                this.PrizeImage = itemView.FindViewById<ImageView>(Resource.Id.order_points_product_image);
                this.PrizeImageSign = itemView.FindViewById<ImageView>(Resource.Id.order_points_product_sign);
                this.PrizeName = itemView.FindViewById<TextView>(Resource.Id.order_points_product_name);
                this.PrizePrice = itemView.FindViewById<TextView>(Resource.Id.order_points_product_price);
                this.PrizeButton = itemView.FindViewById<Button>(Resource.Id.order_points_button);
                this.PrizeLinearLayout = itemView.FindViewById<LinearLayout>(Resource.Id.order_points_product_layout);
            }
        }

        #endregion


    }
}
