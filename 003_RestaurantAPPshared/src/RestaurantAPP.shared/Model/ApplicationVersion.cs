/*
 * Records one released version of an application on one platform, with the version number held as
 * a decimal.
 */
using System;

namespace RestaurantApp.Model
{
    public class ApplicationVersion
    {
        public long VersionID { get; set; }
        public long ApplicationID { get; set; }
        public int PlatformID { get; set; }
        public decimal Version { get; set; }

    }
}
