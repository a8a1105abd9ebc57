namespace RestaurantApp.Model
{
    /// <summary>
    /// A product joined with its menu details.
    /// </summary>
    public class z<TProd, TDetails>
    {
        public TProd prod { get; private set; }
        public TDetails details { get; private set; }

        public z(TProd prod, TDetails details)
        {
            this.prod = prod;
            this.details = details;
        }
    }
}
