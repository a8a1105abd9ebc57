/*
 * Detail screen for a single promotion voucher: it fills labels from the voucher passed to the
 * constructor, offers an activate button only for inactive vouchers, and can grey out the page for
 * vouchers that are neither active nor inactive. Activation goes from the click handler to a
 * background task that calls the loyalty manager. The result then comes back to the UI thread,
 * where it shows a dialog, sets the button and updates the voucher's own state.
 */
using System;
using System.Threading.Tasks;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using PririFen;
using PririFen.Droid;
using RestaurantApp;

namespace PririFen.Droid.Code.Vouchers.Fragments
{
    public class VoucherFragment : Fragment
    {
        /// <summary>
        /// Each accessor searches the inflated view on every use, so they work only after
        /// OnCreateView has returned a view.
        /// </summary>
        private TextView DiscountTitleView => View.FindViewById<TextView>(Resource.Id.voucher_discount_title);
        private TextView DiscountView => View.FindViewById<TextView>(Resource.Id.voucher_discount);
        private TextView NumberTitleView => View.FindViewById<TextView>(Resource.Id.voucher_number_title);
        private TextView NumberView => View.FindViewById<TextView>(Resource.Id.voucher_number);
        private TextView StatusTitleView => View.FindViewById<TextView>(Resource.Id.voucher_status_title);
        private TextView StatusView => View.FindViewById<TextView>(Resource.Id.voucher_status);
        private TextView DateTitleView => View.FindViewById<TextView>(Resource.Id.voucher_date_title);
        private TextView DateView => View.FindViewById<TextView>(Resource.Id.voucher_date);
        private TextView DescriptionView => View.FindViewById<TextView>(Resource.Id.voucher_description);
        private Button ActivateView => View.FindViewById<Button>(Resource.Id.voucher_activate);

        private PromotionVoucher Voucher { get; set; }

        public VoucherFragment(PromotionVoucher voucher)
        {
            Voucher = voucher;
        }

        private void ActivateVoucher()
        {
            // Runs on a worker thread started by the click handler; the result is passed back
            // through RunOnUIThread because HandleActivationResult touches views.
            var activated = DroidManager.Instance.LoyaltyManager.ActivePromotionVoucher(Voucher.COD_VALE);
            RunOnUIThread(() =>
            {
                HandleActivationResult(activated);
            });
        }

        private void HandleActivationResult(bool activated)
        {
            LoadingComponent.ToggleLoading(false);
            if (!activated)
            {
                // The button was hidden on click, so it is shown again for a retry while the
                // voucher is still inactive.
                if (Voucher.ESTADOEnum == PromotionVoucher.ESTADOENUM.INACTIVE)
                {
                    ActivateView.Visibility = ViewStates.Visible;
                }
                new AlertDialogError(Activity, GetString(Resource.String.voucher_error_activate_title), GetString(Resource.String.voucher_error_activate_message)).Show();
                return;
            }
            new AlertDialogMessage(Activity, GetString(Resource.String.voucher_success_activate_title), GetString(Resource.String.voucher_success_activate_message)).Show();
            // Records the new state on the voucher object itself, so anything holding the same
            // object sees the change.
            Voucher.ESTADO = (int)PromotionVoucher.ESTADOENUM.ACTIVE;
            StatusView.Text = GetString(Resource.String.vouchers_voucher_active);
            ActivateView.Visibility = ViewStates.Gone;
        }

        private void ActivateViewClickEvent(object sender, EventArgs e)
        {
            // Hiding the button before the request starts keeps a second tap from sending a
            // duplicate activation.
            ActivateView.Visibility = ViewStates.Gone;
            LoadingComponent.ToggleLoading(true);
            Task.Run(() => 
            {
                ActivateVoucher();
            });
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
	    {
            return inflater.Inflate(Resource.Layout.VoucherFragmentLayout, container, false);
	    }

        public override void OnViewCreated(View view, Android.OS.Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            HookHeaderComponent(Voucher.NOME, false, false);

            var subtitle = GetString(Resource.String.voucher_subtitle);
            if (!string.IsNullOrWhiteSpace(subtitle))
            {
                HeaderComponent.SetSubtitle(subtitle);
            }

            DiscountView.Text = Voucher.GetDiscountText(Activity);
            NumberView.Text = Voucher.VOUCHER;
            StatusView.Text = Voucher.GetStatusText(Activity);
            DateView.Text = Voucher.DATA_VALIDADE.ToString("dd/MM/yy");
            DescriptionView.Text = Voucher.DESCRICAO;

            if (Voucher.ESTADOEnum == PromotionVoucher.ESTADOENUM.INACTIVE)
            {
                // Removing the handler before adding it keeps exactly one handler on the button if
                // this method runs again for the same view.
                ActivateView.Click -= ActivateViewClickEvent;
                ActivateView.Click += ActivateViewClickEvent;
            }
            else
            {
                ActivateView.Visibility = ViewStates.Gone;
            }

            // The grey style applies only when the configuration enables it and the voucher is in
            // a state other than ACTIVE or INACTIVE, such as USED or UNKNOWN. The grey colours
            // fall back to white when no current activity resources are available.
            if (DroidManager.Configuration.AppConfig.VoucherPageConfig.ApplyDisabledStyle &&
                Voucher.ESTADOEnum != PromotionVoucher.ESTADOENUM.ACTIVE &&
                Voucher.ESTADOEnum != PromotionVoucher.ESTADOENUM.INACTIVE)
            {
                HeaderComponent.SetBackgroundColor(Utils.LightGrayColor);
                HeaderComponent.SetTitleColor(Utils.GrayColor);

                View.SetBackgroundColor(Utils.LightGrayColor);
                DiscountTitleView.SetTextColor(Utils.GrayColor);
                DiscountView.SetTextColor(Utils.GrayColor);
                NumberTitleView.SetTextColor(Utils.GrayColor);
                NumberView.SetTextColor(Utils.GrayColor);
                StatusTitleView.SetTextColor(Utils.GrayColor);
                StatusView.SetTextColor(Utils.GrayColor);
                DateTitleView.SetTextColor(Utils.GrayColor);
                DateView.SetTextColor(Utils.GrayColor);
                DescriptionView.SetTextColor(Utils.GrayColor);
            }
        }
    }
}
