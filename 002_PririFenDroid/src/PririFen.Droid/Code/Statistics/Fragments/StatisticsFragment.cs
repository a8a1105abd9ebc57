/*
 * Shows the client's card statistics. When the view is created, LoadDataAsync turns on the loading
 * overlay and fetches the statistic on a worker thread. Back on the UI thread it fills the four
 * text views. If no statistic came back, it shows an error that returns to the previous screen
 * once dismissed.
 */
using System.Threading.Tasks;
using Android.OS;
using Android.Views;
using Android.Widget;
using IxroVex.Unified;
using RestaurantApp;

namespace PririFen.Droid.Code.Statistics.Fragments
{
    /// <summary>
    /// The statistics of the client's card: points earned and redeemed, redemptions and the discount obtained.
    /// </summary>
    public class StatisticsFragment : Fragment
    {
        #region UI Elements
        TextView PointsEarnedTextView => View.FindViewById<TextView>(Resource.Id.statistics_points_earned);
        TextView PointsRedeemedTextView => View.FindViewById<TextView>(Resource.Id.statistics_points_redeemed);
        TextView RedeemedTextView => View.FindViewById<TextView>(Resource.Id.statistics_redeemed);
        TextView DiscountTextView => View.FindViewById<TextView>(Resource.Id.statistics_discount);
        #endregion

        #region Lifecycle Functions
        async void LoadDataAsync()
        {
            RunOnUIThread(() => { LoadingComponent.ToggleLoading(true); });

            // Assigned inside the background task. It stays null when LoyaltyManager is null or
            // the fetch returns nothing.
            CardStatistic statistic = null;

            await Task.Run(() =>
            {
                statistic = DroidManager.Instance.LoyaltyManager?.GetCardStatistic(true);
            });

            RunOnUIThread(() =>
            {
                LoadingComponent.ToggleLoading(false);

                if (statistic == null)
                {
                    // Declared first and assigned next, so the button callback can capture the
                    // dialog and dismiss it.
                    AlertDialogError alertDialog = null;
                    alertDialog = new AlertDialogError(Activity, GetString(Resource.String.unavailable), GetString(Resource.String.dialog_unable_to_load_message), null, (c, e) =>
                    {
                        alertDialog.Dismiss();
                        // Leaves this screen, because there is no data to show.
                        RequestReturnNavigation();
                    });
                    alertDialog.Show();
                    return;
                }

                // The "0" format drops decimals, rounding any fractional value: 12.6 shows as 13.
                PointsEarnedTextView.Text = statistic.PointsEarned.ToString("0");
                PointsRedeemedTextView.Text = statistic.PointsRedeemed.ToString("0");
                RedeemedTextView.Text = statistic.NRedeemed.ToString();
                // The amount is formatted as currency with the pt-PT culture name.
                DiscountTextView.Text = UnifiedUtils.GetCurrencyString(statistic.Discount, "pt-PT");
            });
        }
        #endregion

        #region Override
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.StatisticsFragmentLayout, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            HookHeaderComponent(GetString(Resource.String.statistics_title));

            string subtitle = GetString(Resource.String.statistics_subtitle);
            if (!string.IsNullOrWhiteSpace(subtitle))
            {
                HeaderComponent.SetSubtitle(subtitle);
            }

            // Loading starts only after the header is set, so the overlay appears over a built
            // view.
            LoadDataAsync();
        }
        #endregion
    }
}
