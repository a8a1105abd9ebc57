using System;
using System.Collections.Generic;
using System.Linq;
using RestaurantApp.Model;

namespace RestaurantApp
{
    /// <summary>
    /// A reserved resource (table, sunbed...) in the cart, for a period between two dates, with its extras.
    /// </summary>
    public class CartResourceItem
    {
        private readonly Cart cart;
        private readonly decimal price;

        public ResourceMatrix resourceMatrix { get; private set; }
        public ResourcePeriod ResourcePeriod { get; private set; }
        public DateTime StartingTime { get; private set; }
        public DateTime EndingTime { get; private set; }
        public decimal Discount { get; set; }
        public List<CartResourceExtra> Extras { get; private set; } = new List<CartResourceExtra>();

        public long ResourceMatrixID { get { return resourceMatrix.ResourceMatrixID; } }
        public long ResourcePeriodID { get { return ResourcePeriod.ResourcePeriodID; } }

        /// <summary>
        /// Price of the period plus the price of the extras.
        /// </summary>
        public decimal Total
        {
            get { return price + Extras.Sum(x => (x.Resource.Price ?? 0) * x.Quantity); }
        }

        public CartResourceItem(Cart cart, ResourceMatrix resourceMatrix, ResourcePeriod resourcePeriod, DateTime startingTime, DateTime endingTime, decimal? price)
        {
            this.cart = cart;
            this.resourceMatrix = resourceMatrix;
            ResourcePeriod = resourcePeriod;
            StartingTime = startingTime;
            EndingTime = endingTime;
            this.price = price ?? 0;
        }

        public void AddExtra(CartResourceExtra extra)
        {
            Extras.Add(extra);
            cart.OnCartChanged(new CartChangedEventArgs(CartChangedEventArgs.ChangeTypes.Modified));
        }
    }

    /// <summary>
    /// An extra (e.g. an umbrella) of a reserved resource, with its quantity.
    /// </summary>
    public class CartResourceExtra
    {
        public ResourceExtra Resource { get; set; }
        public int Quantity { get; set; }
    }
}
