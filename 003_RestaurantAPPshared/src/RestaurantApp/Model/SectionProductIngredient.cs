/*
 * Describes an ingredient option for a product; a short Type code is exposed as TypeEnum, and
 * setting Quantity notifies listeners.
 */
using System;

namespace RestaurantApp.Model
{
    public class SectionProductIngredient
    {

        public event EventHandler CartItemIngredientChanged;

        public enum TypeEnum : int
        {
            Without = 1,
            Extra = 2,
            SingleSelection = 3,
            DispatchOrder = 4
        }
        internal int quantity;
        public long ProductID { get; set; }
        public long ProductIngredientID { get; set; }
        public short Type { get; set; }
        /// <summary>
        /// The cast does not validate, so a Type of 5 yields an undefined enum value of 5 rather
        /// than an error.
        /// </summary>
        public TypeEnum IngredientType { get { return (TypeEnum)Type; } }
        public int? MaxQuantity { get; set; }
        public string GroupTag { get; set; }
        public int Quantity
        {
            get { return quantity; }
            // The event fires on every set, even when the value is unchanged, with null event
            // args. Writing the internal quantity field directly skips the event.
            set
            {
                quantity = value;
                if (CartItemIngredientChanged != null)
                    CartItemIngredientChanged(this, null);
            }
        }
        public int? Id { get; set; }


        public SectionProductObject Ingredient { get; set; }

    }
}
