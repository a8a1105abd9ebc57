/*
 * Synchronous wrappers over Xamarin.Essentials SecureStorage that block on its calls and turn any
 * exception into null or false.
 */
using System;
using System.Collections.Generic;
using Xamarin.Essentials;

namespace StorageUtils
{
    public static class KeyChainUtils
    {
        /// <summary>
        /// Entry names in secure storage. Renaming a constant leaves values saved under the old
        /// name unreachable through it.
        /// </summary>
        public static class Keys
        {
            public const string PayPal = "PAYPAL";
            public const string CreditCard = "CREDITCARD";
            public const string FirstUse = "FirstUse";
            public const string UserToken = "appToken";
            public const string UUIDToken = "UUIDToken";
            public const string LoyaltyCard = "loyaltyCard";
            public const string LoyaltyToken = "LoyaltyToken";
            public const string DefaultPaymentMethodType = "DEFAULTPAYMETHODTYPE";
            public const string SymeLioProcessID = "SYMELIO_PROCESS_ID";
            public const string AccumulatorToken = "ACCUMULATOR_TOKEN";
            public const string DeviceModel = "DeviceModel";
            public const string DeviceName = "DeviceName";
            public const string DevicePlatform = "DevicePlatform";
            public const string FCMToken = "FCMToken";
        }

        /// <summary>
        /// Returns the stored string, or null when the key has no entry or anything fails, so
        /// callers cannot tell the two apart.
        /// </summary>
        public static string GetKey(string key)
        {
            try
            {
                return SecureStorage.GetAsync(key).Result;
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// Blocks until the write finishes, then returns true, or false if any exception occurs.
        /// </summary>
        public static bool SetKey(string key, string value)
        {
            try
            {
                SecureStorage.SetAsync(key, value).Wait();
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// Passes through the result of SecureStorage.Remove, and returns false on any exception.
        /// </summary>
        public static bool DeleteKey(string key)
        {
            try
            {
                return SecureStorage.Remove(key);
            }
            catch (Exception ex)
            {
                return false;
            }
        }
    }
}
