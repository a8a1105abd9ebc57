/*
 * Lets the user review the loyalty prizes chosen for redemption, change their quantities within
 * the card's point balance, enter a delivery address and submit the redemption. LoadDataAsync
 * reads the card points and turns Manager.LoyaltyPrizesSelect, a map from prize code to quantity,
 * into PrizeLine objects matched against the prize list given to the constructor. ApplyLines then
 * draws one tagged row per line. The plus and minus handlers change a line, write the new quantity
 * back to the manager's selection, and refresh that row and the points total. The forward button
 * validates the address fields before RedeemPrizesAsync calls the loyalty manager, and MaskWatcher
 * inserts the dash of the XXXX-XXX postal code while typing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using static PririFen.Droid.Code.Activity;
using PririFen.Droid.Code.Components;
using PririFen.Droid.Code.JalreMex.Fragments;
using RestaurantApp;
using IxroVex;
using IxroVex.Unified;

namespace PririFen.Droid.Code.Order.Fragments
{
    public class StoreCheckoutPointsProductFragment : Fragment
    {
        /// <summary>
        /// One selected prize and how many units of it are redeemed; SpentPoints multiplies the
        /// two.
        /// </summary>
        public class PrizeLine
        {
            public RestaurantApp.PrizeResponse Prize { get; set; }

            public int Quantity { get; set; }

            public PrizeLine()
                : base()
            {
            }
        }

        /// <summary>
        /// Text watcher that adds the literal characters of a mask, where X marks a free position,
        /// as the user types forward.
        /// </summary>
        private class MaskWatcher : Java.Lang.Object, ITextWatcher
        {
            private bool IsRunning { get; set; }
            private bool IsDeleting { get; set; }
            private string Mask { get; set; }

            public MaskWatcher(string mask)
                : base()
            {
                IsRunning = false;
                IsDeleting = false;
                Mask = mask;
            }

            public void AfterTextChanged(IEditable s)
            {
                // IsRunning blocks the re-entry caused by this method's own Append or Insert.
                // IsDeleting skips formatting after a deletion, so a dash can be removed.
                if (IsRunning || IsDeleting)
                {
                    return;
                }
                IsRunning = true;
                int length = s.Length();
                // Worked with the mask XXXX-XXX: after typing 1234 the length is 4 and Mask[4] is
                // '-', so the dash is appended, giving 1234-. If the dash was deleted and a fifth
                // digit typed, giving 12345, then Mask[5] is X and Mask[4] is not, so the dash is
                // inserted at index 4, giving 1234-5. Empty text and lengths of 8 or more are left
                // alone.
                if (length > 0 && length < Mask.Length)
                {
                    if (Mask[length] != 'X')
                    {
                        s.Append(Mask[length]);
                    }
                    else if (Mask[length - 1] != 'X')
                    {
                        s.Insert(length - 1, Mask, length - 1, length);
                    }
                }
                IsRunning = false;
            }

            public void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after)
            {
                // A change that removes more characters than it adds counts as a deletion for the
                // next AfterTextChanged.
                IsDeleting = count > after;
            }

            public void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count)
            {
            }
        }

        private LinearLayout ItemsContainer => View.FindViewById<LinearLayout>(Resource.Id.store_checkout_items_container);
        private View NameView => View.FindViewById<View>(Resource.Id.order_name);
        private TextFieldComponent NameTextField { get; set; }
        private View AddressView => View.FindViewById<View>(Resource.Id.order_address);
        private TextFieldComponent AddressTextField { get; set; }
        private View Address2View => View.FindViewById<View>(Resource.Id.order_address2);
        private TextFieldComponent Address2TextField { get; set; }
        private View PostalCodeView => View.FindViewById<View>(Resource.Id.order_address_postalcode);
        private TextFieldComponent PostalCodeTextField { get; set; }
        private View LocationView => View.FindViewById<View>(Resource.Id.order_address_location);
        private TextFieldComponent LocationTextField { get; set; }
        private Button ForwardButton => View.FindViewById<Button>(Resource.Id.store_checkout_forward);
        private TextView TotalPointsView => View.FindViewById<TextView>(Resource.Id.store_checkout_total);
        private IxroVexManager Manager { get; set; }
        private MaskWatcher PostalCodeWatcher { get; set; }
         
        private List<PrizeResponse> Prizes { get; set; }
        private List<PrizeLine> PrizeLines { get; set; }
        /// <summary>
        /// Null when LoyaltyManager is null. A null balance makes the comparison in
        /// LineIncreaseButtonEvent false, so increases are then not limited.
        /// </summary>
        private int? CardPoints { get; set; }

        /// <summary>
        /// Total points over all lines, e.g. 2 x 100 plus 1 x 50 gives 250; it is 0 while
        /// PrizeLines is still null.
        /// </summary>
        private int SpentPoints => PrizeLines?.Sum(query => query.Prize.Points * query.Quantity) ?? 0;

        public StoreCheckoutPointsProductFragment(List<PrizeResponse> prizes)
            : base()
        {
            Manager = DroidManager.GetInstance();
            // One watcher per fragment instance, reused when the view is rebuilt; OnViewCreated
            // removes it before adding it.
            PostalCodeWatcher = new MaskWatcher("XXXX-XXX");
            Prizes = prizes;
        }

        /// <summary>
        /// Shows the overlay, then on a worker thread reads the point balance and rebuilds
        /// PrizeLines from the manager's selection. Each line's Prize is the first entry of Prizes
        /// whose Code equals the selection key. The UI thread then draws the rows and the total and
        /// hides the overlay.
        /// </summary>
        private async void LoadDataAsync()
        {
            RunOnUIThread(() => LoadingComponent.ToggleLoading(true));
            await Task.Run(() =>
            {
                CardPoints = Manager.LoyaltyManager?.Getpoints();
                // The list is reset before the early return, so an empty or missing selection
                // renders no rows and a total of 0.
                PrizeLines = new List<PrizeLine>();
                if (Manager.LoyaltyPrizesSelect == null || !Manager.LoyaltyPrizesSelect.Any())
                {
                    return;
                }
                foreach (var line in Manager.LoyaltyPrizesSelect)
                {
                    PrizeLines.Add(new PrizeLine()
                    {
                        Prize = Prizes.FirstOrDefault(query => query.Code == line.Key),
                        Quantity = line.Value
                    });
                }
            });
            RunOnUIThread(() =>
            {
                ApplyLines();
                UpdateTotal();
                LoadingComponent.ToggleLoading(false);
            });
        }

        /// <summary>
        /// Clears the container and inflates one row per line. The row tag, L_ plus the prize code,
        /// is what UpdateItemView searches for. Each button carries the prize code as a Java Long,
        /// which the click handlers cast back to long?.
        /// </summary>
        private void ApplyLines()
        {
            ItemsContainer.RemoveAllViews();
            foreach (var line in PrizeLines)
            {
                var view = LayoutInflater.Inflate(Resource.Layout.StoreCheckoutPointsItemTemplate, null, false);
                view.Tag = new Java.Lang.String("L_" + line.Prize.Code.ToString());
                var name = view.FindViewById<TextView>(Resource.Id.checkout_item_name);
                var points = view.FindViewById<TextView>(Resource.Id.checkout_tuga_points);
                var quantity = view.FindViewById<TextView>(Resource.Id.checkout_item_quantity);
                var decreaseButton = view.FindViewById<Button>(Resource.Id.checkout_item_decrease);
                var increaseButton = view.FindViewById<Button>(Resource.Id.checkout_item_increase);

                name.Text = line.Prize.Reference.ToUpperInvariant();
                points.Text = string.Format("{0} {1}", line.Prize.Points, GetString(Resource.String.points));
                quantity.Text = line.Quantity.ToString();

                decreaseButton.Tag = new Java.Lang.Long(line.Prize.Code);
                decreaseButton.Click += LineDecreaseButtonEvent;
                increaseButton.Tag = new Java.Lang.Long(line.Prize.Code);
                increaseButton.Click += LineIncreaseButtonEvent;
                ItemsContainer.AddView(view);
            }
        }

        private void UpdateTotal()
        {
            TotalPointsView.Text = string.Format("{0} {1}", SpentPoints, GetString(Resource.String.points));
        }

        private void UpdateItemView(PrizeLine prizeLine)
        {
            // Finds the row by the tag set in ApplyLines; if the row or its quantity view is
            // missing, nothing changes.
            var view = ItemsContainer.FindViewWithTag("L_" + prizeLine.Prize.Code.ToString());
            if (view is null)
            {
                return;
            }
            var quantity = view.FindViewById<TextView>(Resource.Id.checkout_item_quantity);
            if (quantity is null)
            {
                return;
            }
            quantity.Text = prizeLine.Quantity.ToString();
        }

        /// <summary>
        /// Sends the redemption on a worker thread, with the address and floor joined by a space
        /// and the default store code of the first line's prize. On success the manager's selection
        /// is reset and a dialog's finish button navigates to JalreMexFragment with the back stack
        /// cleared. On failure a generic error dialog is shown.
        /// </summary>
        private async void RedeemPrizesAsync(string name, string address, string floor,
            string postalCode, string locality)
        {
            RunOnUIThread(() => LoadingComponent.ToggleLoading(true));
            bool isSuccess = false;
            await Task.Run(() =>
            {
                isSuccess = Manager.LoyaltyManager.RedeemPrizes(name, address + " " + floor, postalCode, locality,
                    PrizeLines.FirstOrDefault().Prize.DefaultStoreCode);
            });
            RunOnUIThread(() =>
            {
                LoadingComponent.ToggleLoading(false);
                if (isSuccess)
                {
                    Manager.ResetLoyaltyPrizesSelect();
                    H3AlertDialog alertDialog = null;
                    alertDialog = new AlertDialogMessage(Activity,
                        GetString(Resource.String.store_checkout_points_order_dialog_success),
                        positiveButtonText: GetString(Resource.String.finish),
                        positiveButtonEvent: (c, e) =>
                    {
                        alertDialog.Dismiss();
                        RequestNavigationTo(new JalreMexFragment(), addToBackStack: true,
                            clearStack: true, transitionAnimation: TransitionAnimation.SlideRight);
                    });
                    alertDialog.Show();
                    return;
                }
                new AlertDialogMessage(Activity, GetString(Resource.String.error),
                    GetString(Resource.String.dialog_error_message)).Show();
            });
        }

        private void LineDecreaseButtonEvent(object sender, EventArgs e)
        {
            if ((sender as Button) is not Button button)
            {
                return;
            }
            long? prizeCode = (long?)button.Tag;
            if (!prizeCode.HasValue)
            {
                return;
            }
            var line = PrizeLines.FirstOrDefault(query => query.Prize.Code == prizeCode);
            if (line is null)
            {
                return;
            }
            // A quantity never drops below 1 here; e.g. a line at 1 stays at 1, so no line can be
            // removed from this screen.
            if(line.Quantity - 1 <= 0)
            {
                return;
            }
            line.Quantity -= 1;
            // Writing back keeps the manager's selection in step, since LoadDataAsync rebuilds the
            // lines from it.
            Manager.LoyaltyPrizesSelect[line.Prize.Code] = line.Quantity;
            UpdateItemView(line);
            UpdateTotal();
        }

        private void LineIncreaseButtonEvent(object sender, EventArgs e)
        {
            if((sender as Button) is not Button button)
            {
                return;
            }
            long? prizeCode = (long?)button.Tag;
            if (!prizeCode.HasValue)
            {
                return;
            }
            var line = PrizeLines.FirstOrDefault(query => query.Prize.Code == prizeCode);
            if (line is null)
            {
                return;
            }
            // Rejects a unit that would overdraw the balance. E.g. with a balance of 300, 250
            // spent and a 100-point prize, 350 > 300, so nothing changes.
            if(SpentPoints + line.Prize.Points > CardPoints)
            {
                return;
            }
            line.Quantity += 1;
            Manager.AddToLoyaltyPrizesSelect(line.Prize.Code, line.Quantity);
            UpdateItemView(line);
            UpdateTotal();
        }

        private void ForwardButtonClickEvent(object sender, EventArgs e)
        {
            // Name, address and location must be non-blank, and the handler returns silently if
            // one is not; the floor field is optional.
            if (string.IsNullOrWhiteSpace(NameTextField.Text)
                || string.IsNullOrWhiteSpace(AddressTextField.Text)
                || string.IsNullOrWhiteSpace(LocationTextField.Text))
            {
                return;
            }
            // The postal code is checked against the Portuguese format rule; a failure shows a
            // warning dialog and stops.
            if (!UnifiedUtils.ValidatePortuguesePostalCode(PostalCodeTextField.Text))
            {
                AlertDialogMessage alertDialog = new AlertDialogMessage(Activity,
                    GetString(Resource.String.postal_code),
                    GetString(Resource.String.settings_personal_data_profile_dialog_postal_code_error_message),
                    DroidManager.Configuration.AppConfig.AlertConfig.WarningImageDrawable);
                alertDialog.Show();
                return;
            }
            RedeemPrizesAsync(NameTextField.Text, AddressTextField.Text, Address2TextField.Text,
                PostalCodeTextField.Text, LocationTextField.Text);
        }

        #region UI
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.StoreCheckoutPointsProductFragmentLayout, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            HookHeaderComponent(GetString(Resource.String.checkout), false);

            // The text fields are created anew for each view; ForwardButtonClickEvent reads them,
            // so it is wired only after they exist.
            NameTextField = new TextFieldComponent(NameView, false)
            {
                TextLabel = GetString(Resource.String.name)
            };
            NameTextField.SetSingleLine(true);
            AddressTextField = new TextFieldComponent(AddressView, false);
            AddressTextField.TextLabel = GetString(Resource.String.address);
            AddressTextField.SetSingleLine(true);
            Address2TextField = new TextFieldComponent(Address2View, false);
            Address2TextField.TextLabel = GetString(Resource.String.address_floor);
            Address2TextField.SetSingleLine(true);
            PostalCodeTextField = new TextFieldComponent(PostalCodeView, false);
            PostalCodeTextField.TextLabel = GetString(Resource.String.postal_code) + " (xxxx-xxx)";
            // Digits and dash only, at most 8 characters, matching the length of the XXXX-XXX
            // mask.
            PostalCodeTextField.InputType = Android.Text.InputTypes.ClassNumber;
            PostalCodeTextField.EditTextMaxChar = 8;
            PostalCodeTextField.KeyListener = DigitsKeyListener.GetInstance("0123456789-");
            PostalCodeTextField.SetSingleLine(true);
            PostalCodeTextField.RemoveTextChangedListener(PostalCodeWatcher);
            PostalCodeTextField.AddTextChangedListener(PostalCodeWatcher);
            LocationTextField = new TextFieldComponent(LocationView, false);
            LocationTextField.TextLabel = GetString(Resource.String.address_location);
            LocationTextField.SetSingleLine(true);

            // Removing then adding the handler keeps one subscription if the view is created
            // again.
            ForwardButton.Click -= ForwardButtonClickEvent;
            ForwardButton.Click += ForwardButtonClickEvent;

            // Started last, after the fields and the button exist.
            LoadDataAsync();
        }
        #endregion
    }
}
