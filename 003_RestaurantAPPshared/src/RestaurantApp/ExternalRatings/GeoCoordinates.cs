/*
 * Computes the great-circle distance between two latitude/longitude points given in degrees, using
 * the spherical law of cosines on a sphere of fixed radius.
 */
using System;

namespace RestaurantApp.ExternalRatings
{
    class GeoCoordinates
    {
        private static double Radius = 6371.009;
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        private static double GetRadians(double value)
        {
            return (Math.PI * value) / 180.0;
        }

        public static double CalculateDistance(GeoCoordinates pointA, GeoCoordinates pointB)
        {
            // Despite their names, these two variables hold the sines of each latitude, as the law
            // of cosines needs.
            var cosDeltaLatitudeA = Math.Sin(GetRadians(pointA.Latitude));
            var cosDeltaLatitudeB = Math.Sin(GetRadians(pointB.Latitude));
            var cosLatitudeA = Math.Cos(GetRadians(pointA.Latitude));
            var cosLatitudeB = Math.Cos(GetRadians(pointB.Latitude));
            var cosDeltaLongitude = Math.Cos(GetRadians(pointA.Longitude) - GetRadians(pointB.Longitude));

            var c = cosDeltaLatitudeA * cosDeltaLatitudeB + cosLatitudeA * cosLatitudeB * cosDeltaLongitude;

            // The result is in the radius's unit. For example, two equator points 90° apart give c
            // = 0 and acos = π/2, which is about 10007.56 km.
            return Radius * Math.Acos(c);
        }
    }
}
