namespace RestaurantApp.Model
{
    /// <summary>
    /// A product joined with its menu details.
    /// </summary>
    public class ProductWithDetails<TProd, TDetails>
    {
        public TProd prod { get; private set; }
        public TDetails details { get; private set; }

        /// <summary>
        /// The pair cannot be changed after construction because both setters are private.
        /// </summary>
        public ProductWithDetails(TProd prod, TDetails details)
        {
            this.prod = prod;
            this.details = details;
        }
    }
}
