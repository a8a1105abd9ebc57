/*
 * A phone type record whose nested enum names 1 landline and 2 mobile phone.
 */
using System;

namespace RestaurantApp.Model
{
    public class PhoneType
    {
        public enum Type
        {
            landline = 1,
            mobilePhone = 2
        }

        public int PhoneTypeID { get; set; }
        public string Name { get; set; }

    }
}
