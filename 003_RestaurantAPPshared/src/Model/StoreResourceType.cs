namespace RestaurantApp.Model
{
    /// <summary>
    /// Store resource type.
    /// </summary>
    public class StoreResourceType : GenericObject
    {
        /// <summary>
        /// Gets or sets the store I.
        /// </summary>
        /// <value>The store I.</value>
        public long StoreID { get; set; }

        /// <summary>
        /// Gets or sets the type of the resource.
        /// </summary>
        /// <value>The type of the resource.</value>
        public long ResourceTypeID { get; set; }

        /// <summary>
        /// Gets or sets the resource period I.
        /// </summary>
        /// <value>The resource period I.</value>
        public long ResourcePeriodID { get; set; }

        /// <summary>
        /// Gets or sets the price.
        /// </summary>
        /// <value>The price.</value>
        public decimal? Price { get; set; }
    }
}
