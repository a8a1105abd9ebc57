namespace RestaurantApp.Model
{
    /// <summary>
    /// Type of the rated resource, the typeId of the api/rating calls.
    /// </summary>
    public enum RatingEntityEnum
    {
        /// <summary>
        /// Rating compares raw typeId numbers, so these values must stay as they are.
        /// </summary>
        Store = 1,
        Product = 2
    }
}
