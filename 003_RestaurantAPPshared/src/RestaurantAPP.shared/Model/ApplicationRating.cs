/*
 * Rating entry whose Name is a single char, not a string.
 */
namespace RestaurantApp.Model
{
    public class ApplicationRating
    {
        public int ApplicationRatingID { get; set; }
        public char Name { get; set; }

    }
}
