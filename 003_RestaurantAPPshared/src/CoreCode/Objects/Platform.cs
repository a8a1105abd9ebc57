/*
 * A platform record with a numeric ID, a name and an icon string.
 */
using System;

namespace RestaurantApp.Model
{
    public class Platform
    {

        public int PlatformID { get; set; }

        public string Name { get; set; }

        public string Icon { get; set; }

    }
}
