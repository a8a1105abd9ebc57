using System;

namespace RestaurantApp
{
    public static class GPSUtils
    {
        /// <summary>
        /// Great-circle distance between two points; unit 'K' kilometres, 'N' nautical miles, otherwise statute miles.
        /// </summary>
        public static double distance(double lat1, double lon1, double lat2, double lon2, char unit)
        {
            double radius = unit == 'K' ? 6371.0 : unit == 'N' ? 3440.065 : 3958.8;
            double dLat = (lat2 - lat1) * Math.PI / 180.0;
            double dLon = (lon2 - lon1) * Math.PI / 180.0;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                       Math.Cos(lat1 * Math.PI / 180.0) * Math.Cos(lat2 * Math.PI / 180.0) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return radius * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }
    }
}
