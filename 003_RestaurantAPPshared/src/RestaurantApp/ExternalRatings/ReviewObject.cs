/*
 * Describes one review from an outside or internal source: author, photo, rating, text and date,
 * plus its source. Internal setters let only this assembly fill it in.
 */
using System;

namespace RestaurantApp.ExternalRatings
{
    public enum ReviewSource { Unknown, Internal, Google, Yelp, Facebook, Foursquare, Zomato }

    public class ExternalReviewObject
    {
        public ReviewSource Source { get; internal set; }
        public string UserName { get; internal set; }
        public string UserPhoto { get; internal set; }
        public double Rating { get; internal set; }
        public string Review { get; internal set; }
        public DateTime Date { get; internal set; }

    }
}
