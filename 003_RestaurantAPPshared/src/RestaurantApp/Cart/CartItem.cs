using System;
using System.Collections.Generic;
using System.Linq;
using RestaurantApp.Model;

namespace RestaurantApp
{
    /// <summary>
    /// One line of the cart: a product with its quantity and price, its place in a menu (the lines of a menu's choices
    /// have the menu's line as parent) and its ingredients (removed / extra).
    /// </summary>
    public class CartItem
    {
        private readonly Cart cart;
        private decimal quantity;

        /// <summary>
        /// Raised when the quantity or the ingredients of the line change.
        /// </summary>
        public event EventHandler CartItemChanged;

        public int Id { get; private set; }
        public int Line { get; private set; }
        public int? ParentId { get; private set; }
        public int? LinkedLineId { get; set; }
        public long? MenuId { get; private set; }
        public int? MenuLevel { get; private set; }
        public long? ParentMenuId { get; private set; }
        public int? ParentMenuLevel { get; private set; }
        public SectionProductObject Product { get; private set; }
        public long ProductId { get { return Product.product.ProductID; } }
        public string ProductName { get { return Product.productTranslation?.Name ?? Product.product.ProductExternalName; } }
        public decimal UnitPrice { get; set; }
        public decimal? PVPvalue { get; set; }
        public decimal QuantityOffer { get; set; }
        public decimal? LineLoyaltyDiscountValue { get; set; }
        public List<SectionProductIngredient> ProductIngredients { get; private set; }
        public string Observations { get; set; }
        public DateTime CreationDate { get; private set; }
        public bool PackagingTax { get; set; }
        public bool DeliveryTax { get; set; }
        public long? LineFuelCode { get; set; }

        /// <summary>
        /// Quantity of the line; the lines of its menu choices follow it.
        /// </summary>
        public decimal Quantity
        {
            get { return quantity; }
            set
            {
                if (quantity == value)
                    return;
                quantity = value;
                // The list is copied before the loop, and the x != this check keeps a line that
                // names itself as parent from setting its own quantity again. The equality check
                // above also ends the cascade and stops repeated events when nothing changes.
                foreach (var child in cart.Lines.Where(x => x.ParentId == Id && x != this).ToList())
                    child.Quantity = value;
                // Raised after the child lines are updated, so handlers already see the new
                // quantities of the whole menu.
                CartItemChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Unit price plus its extra ingredients, for the quantity not offered.
        /// </summary>
        public decimal Total
        {
            get
            {
                decimal ingredients = ProductIngredients?.Sum(x => x.Quantity * (x.Ingredient?.Price ?? 0)) ?? 0;
                // Extras are priced per unit, and an ingredient without Ingredient adds 0. With
                // UnitPrice 5, one extra of quantity 2 at 0.5, Quantity 3 and QuantityOffer 1, the
                // total is (5 + 1) * 2 = 12.
                return (UnitPrice + ingredients) * (Quantity - QuantityOffer);
            }
        }

        /// <summary>
        /// Value of one unit of the line with its menu choices.
        /// </summary>
        public decimal MenuValue
        {
            get
            {
                // Avoids dividing by zero.
                if (Quantity == 0)
                    return 0;
                // With Total 12, child totals of 6 and Quantity 3, the value is 18 / 3 = 6.
                return (Total + cart.GetAllItemChilds(this).Sum(x => x.Total)) / Quantity;
            }
        }

        public CartItem(int? parentId, SectionProductObject product, decimal quantity, long? parentMenuId, long? menuId, int? parentMenuLevel, int? menuLevel, Cart cart, string observations = null)
            : this(parentId, product, quantity, product.Price ?? 0, cart)
        {
            ParentMenuId = parentMenuId;
            MenuId = menuId;
            ParentMenuLevel = parentMenuLevel;
            MenuLevel = menuLevel;
            Observations = observations;
        }

        public CartItem(int? parentId, SectionProductObject product, decimal quantity, decimal unitPrice, Cart cart)
        {
            this.cart = cart;
            // Each new line takes the next Id and the next Line number from the cart's counters.
            Id = ++cart.ItemsID;
            Line = ++cart.LineCount;
            ParentId = parentId;
            Product = product;
            this.quantity = quantity;
            UnitPrice = unitPrice;
            CreationDate = DateTime.Now;
            ProductIngredients = product.GetIngredients()?.ToList() ?? new List<SectionProductIngredient>();
            // Each ingredient keeps a handler pointing at this line until Remove runs.
            foreach (var ingredient in ProductIngredients)
                ingredient.CartItemIngredientChanged += IngredientChanged;
        }

        /// <summary>
        /// Detaches the line from its ingredients when it leaves the cart.
        /// </summary>
        public void Remove()
        {
            foreach (var ingredient in ProductIngredients)
                ingredient.CartItemIngredientChanged -= IngredientChanged;
        }

        private void IngredientChanged(object sender, EventArgs e)
        {
            CartItemChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
