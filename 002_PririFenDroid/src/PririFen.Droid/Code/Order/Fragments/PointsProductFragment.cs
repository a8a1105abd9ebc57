/*
 * Lets the user pick how many of one loyalty prize to redeem, limited by the card's points that
 * are not already committed to other selected prizes. LoadDataAsync fetches the card points on a
 * background task, then calls ApplyData on the UI thread. ApplyData computes the remaining points
 * and the maximum quantity, and fills the views. The quantity buttons change the text field within
 * 1..MaxQtdAllow, and RefreshButtonAddText redraws the total after each change. The add button
 * writes the chosen quantity to the manager's prize selection and navigates back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using FFImageLoading;
using IxroVex;
using RestaurantApp;
using Get = IxroVex;

namespace PririFen.Droid.Code.Order.Fragments
{
    public class PointsProductFragment : Fragment
    {
        IxroVexManager Manager;

        #region Views
        public ImageView prizeImageSign => this.View.FindViewById<ImageView>(Resource.Id.order_points_product_sign);
        public ImageView prizeImage => this.View.FindViewById<ImageView>(Resource.Id.points_product_image);
        public TextView prizeName => this.View.FindViewById<TextView>(Resource.Id.order_points_product_name);
        public TextView prizeReference => this.View.FindViewById<TextView>(Resource.Id.points_product_reference);
        public TextView prizeDescription => this.View.FindViewById<TextView>(Resource.Id.points_product_description);
        public ImageButton qtdAddButton => this.View.FindViewById<ImageButton>(Resource.Id.points_product_quantity_increase);
        public ImageButton qtdDelButton => this.View.FindViewById<ImageButton>(Resource.Id.points_product_quantity_decrease);
        public TextView prizeQuantity => this.View.FindViewById<TextView>(Resource.Id.points_product_quantity);
        public Button addCartButton => this.View.FindViewById<Button>(Resource.Id.points_product_add_button);
        public TextView prizeButtonTotal => this.View.FindViewById<TextView>(Resource.Id.points_product_total);

        ImageButton PrizeBackButton => this.View.FindViewById<ImageButton>(Resource.Id.prize_header_back);
        #endregion

        #region Vars
        PrizeResponse PrizeSelected { get; set; }
        List<PrizeResponse> Prizes { get; set; }

        /// <summary>
        /// Null when the manager has no loyalty manager; ApplyData treats that as 0 points.
        /// </summary>
        Int32? CardPoints { get; set; }
        int MaxQtdAllow { get; set; }
        /// <summary>
        /// Holds the points committed to other prizes for a moment during ApplyData, then the
        /// remaining points, which is what the total label shows.
        /// </summary>
        int SpentPoints { get; set; }
        #endregion

        public PointsProductFragment(PrizeResponse prizeSelected, List<PrizeResponse> prizes)
        {
            Manager = DroidManager.GetInstance();

            PrizeSelected = prizeSelected;
            Prizes = prizes;
        }


        #region Events
        private void AddQtdButtonClickEvent(object sender, EventArgs e)
        {
            var quantityStr = prizeQuantity.Text;
            // Unparsable text gives 0, so a press turns it into 1.
            int.TryParse(quantityStr, out var currentQuantity);

            currentQuantity++;

            // Values above MaxQtdAllow are clamped to it. When nothing is affordable (MaxQtdAllow
            // ≤ 0) the field stays at 1.
            prizeQuantity.Text = currentQuantity > MaxQtdAllow ? (MaxQtdAllow <= 0 ? "1" : MaxQtdAllow.ToString()) : currentQuantity.ToString();
            RefreshButtonAddText();
        }

        private void RemoveQtdButtonClickEvent(object sender, EventArgs e)
        {
            var quantityStr = prizeQuantity.Text;
            int.TryParse(quantityStr, out var currentQuantity);

            currentQuantity--;

            // The quantity never drops below 1.
            prizeQuantity.Text = currentQuantity <= 0 ? "1" : currentQuantity.ToString();
            RefreshButtonAddText();
        }

        private void AddProductButtonClickEvent(object sender, EventArgs e)
        {
            var quantityStr = prizeQuantity.Text;
            int.TryParse(quantityStr, out var currentQuantity);

            // Only quantities from 1 to MaxQtdAllow are stored; otherwise the press does nothing
            // and the screen stays open.
            if (currentQuantity > 0 && currentQuantity <= MaxQtdAllow)
            {
                Manager.AddToLoyaltyPrizesSelect(PrizeSelected.Code, currentQuantity);
                this.RequestReturnNavigation(false);
            }
        }

        private void PrizeBackButtonClickEvent(object sender, EventArgs e)
        {
            this.RequestReturnNavigation(false);
        }
        #endregion


        private async void LoadDataAsync()
        {
            this.RunOnUIThread(() =>
            {
                LoadingComponent.ToggleLoading(true);
            });

            await Task.Run(() =>
            {
                CardPoints = Manager.LoyaltyManager?.Getpoints();
            });

            this.RunOnUIThread(() =>
            {
                this.ApplyData();
                LoadingComponent.ToggleLoading(false);
            });
        }

        private void ApplyData()
        {
            // Points used by the other selected prizes: each entry's quantity times that prize's
            // Points, or 0 when the code is not in Prizes.
            SpentPoints = Manager.LoyaltyPrizesSelect?.Where(x => x.Key != PrizeSelected.Code)?.Sum(entry => entry.Value * (Prizes?.FirstOrDefault(prize => prize.Code == entry.Key)?.Points ?? 0)) ?? 0;
            // A null selection gives 1. A selection without this code gives an empty sum of 0,
            // which the next lines show as 1.
            var alreadyAddedBefore = Manager.LoyaltyPrizesSelect?.Where(x => x.Key == PrizeSelected.Code)?.Sum(entry => entry.Value) ?? 1;
            var quantity = alreadyAddedBefore;

            prizeQuantity.Text = quantity <= 0 ? "1" : quantity.ToString();

            prizeName.Text = PrizeSelected?.Name;
            prizeReference.Text = this.GetString(Resource.String.by).ToUpperInvariant() + " " + PrizeSelected?.Reference.ToUpperInvariant();
            prizeDescription.Text = PrizeSelected?.Descricao;

            // Each of the four listed external references sets a matching dish image and signature
            // drawable. Any other value leaves both images as the layout defines them.
            switch (PrizeSelected.ExternalReference)
            {
                case "27937":
                    prizeImage.SetImageResource(Resource.Drawable.prato_aka);
                    prizeImageSign.SetImageResource(Resource.Drawable.assinatura_aka);
                    break;
                case "27938":
                    prizeImage.SetImageResource(Resource.Drawable.prato_mar);
                    prizeImageSign.SetImageResource(Resource.Drawable.assinatura_mar);
                    break;
                case "27939":
                    prizeImage.SetImageResource(Resource.Drawable.prato_belem);
                    prizeImageSign.SetImageResource(Resource.Drawable.assinatura_belem);
                    break;
                case "27940":
                    prizeImage.SetImageResource(Resource.Drawable.prato_kruella);
                    prizeImageSign.SetImageResource(Resource.Drawable.assinatura_kruella);
                    break;
            }


            // For example, 500 card points minus 2 × 100 already committed leaves 300. With a
            // prize cost of 120, the next line gives floor(300 / 120) = 2.
            SpentPoints = (CardPoints ?? 0) - SpentPoints;

            MaxQtdAllow = (int)Math.Floor((decimal)SpentPoints / PrizeSelected.Points);

            RefreshButtonAddText();
        }


        private void RefreshButtonAddText()
        {
            var quantityStr = prizeQuantity.Text;
            int.TryParse(quantityStr, out var currentQuantity);

            // Reuses currentQuantity as a cost: quantity × Points when something is affordable,
            // else the price of one unit. With 300 remaining, quantity 2 and cost 120, the label
            // reads "300/240".
            currentQuantity = MaxQtdAllow > 0 ? currentQuantity * PrizeSelected.Points : PrizeSelected.Points;

            this.addCartButton.Enabled = MaxQtdAllow > 0;

            this.prizeButtonTotal.Text = $"{SpentPoints}/{currentQuantity}";
        }


        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.PointsProductFragmentLayout, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Removing before adding keeps a single subscription per button.
            qtdAddButton.Click -= AddQtdButtonClickEvent;
            qtdAddButton.Click += AddQtdButtonClickEvent;

            qtdDelButton.Click -= RemoveQtdButtonClickEvent;
            qtdDelButton.Click += RemoveQtdButtonClickEvent;

            addCartButton.Click -= AddProductButtonClickEvent;
            addCartButton.Click += AddProductButtonClickEvent;

            PrizeBackButton.Click -= PrizeBackButtonClickEvent;
            PrizeBackButton.Click += PrizeBackButtonClickEvent;

            this.LoadDataAsync();
        }

    }
}
