using System.Linq;
using RestaurantApp.Model;

namespace RestaurantApp
{
    public partial class Cart : GenericObject
    {
        /// <summary>
        /// Removes every line of the product (e.g. cutlery, bag).
        /// </summary>
        public void CleanProduct(long productId)
        {
            foreach (CartItem line in Lines.Where(x => x.ProductId == productId).ToList())
                Remove(line);
        }

        /// <summary>
        /// Adds one unit of the store's product, unless the cart already has it.
        /// </summary>
        public void AddUniqueProduct(long productId)
        {
            if (Lines.Any(x => x.ProductId == productId))
                return;
            SectionProductObject product = manager.GetProduct(Store, productId);
            if (product?.product != null)
                Add(product);
        }

        public void SetRestaurant()
        {
            DeliveryType = DeliveryTypeEnum.Restaurant;
        }

        public void SetTakAway()
        {
            DeliveryType = DeliveryTypeEnum.TakeAway;
        }

        /// <summary>
        /// Puts the logged in client's loyalty card on the cart (its prizes and vouchers become available) and validates the order.
        /// </summary>
        public ValidationResult ValidateWithLoyalty()
        {
            if (manager.LoyaltyManager?.Client?.CodCartao != null)
                SetLoyaltyCard();
            return Validate(true);
        }
    }
}
