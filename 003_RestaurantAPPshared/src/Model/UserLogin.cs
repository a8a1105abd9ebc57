using System;
using System.Collections.Generic;

namespace RestaurantApp.Model
{
    /// <summary>
    /// User login.
    /// </summary>
    public class UserLogin
    {
        /// <summary>
        /// Codes are not sequential and must match the numeric results of registration, so members
        /// cannot be renumbered or reordered by value. OK, at 0, is the only success code.
        /// </summary>
        public enum UserRegisterResult
        {
            /// <summary>
            /// Only zero means the registration succeeded. Every other member is a failure reason.
            /// </summary>
            OK = 0,
            MISSING_CREDENTIALS = 81,
            INVALID_EMAIL = 62,
            USER_EXISTS = 230,
            INVALID_NIF = 64,
            INVALID_SEX = 68,
            ERROR = 69
        }

        /// <summary>
        /// user_id is the key StoreObject.IsFavorite uses to look up the user's favorite stores in
        /// the manager.
        /// </summary>
        public long user_id { get; set; }
        public long client_id { get; set; }
        public string username { get; set; }
        public string name { get; set; }
        public string image { get; set; }
        public string external_card_id { get; set; }
        public long entityID { get; set; }
        public double exp { get; set; }
        /// <summary>
        /// May be null when not sent, so check it before iterating.
        /// </summary>
        public List<long> shoppingIds { get; set; }
        public string access_token { get; set; }
        /// <summary>
        /// Non-nullable, so a missing value reads as 0 rather than null.
        /// </summary>
        public int preferedLanguageID { get; set; }
        /// <summary>
        /// Nullable, so a missing version stays distinct from any real version number.
        /// </summary>
        public short? TermsAndConditionsVersion { get; set; }
    }

    /// <summary>
    /// User registration data.
    /// </summary>
	public class UserLoginRegister
    {
        /// <summary>
        /// Gets or sets the business directory I.
        /// </summary>
        /// <value>The business directory I.</value>
        public long? BusinessDirectoryDepartmentID;

        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        /// <value>The username.</value>
        public string Username { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>The password.</value>
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the tax I.
        /// </summary>
        /// <value>The tax I.</value>
        public string TaxID { get; set; }

        /// <summary>
        /// Gets or sets the sex.
        /// </summary>
        /// <value>The sex.</value>
        public string Sex { get; set; }

        /// <summary>
        /// Gets or sets the loyalty card.
        /// </summary>
        /// <value>The loyalty card.</value>
        public string LoyaltyCard { get; set; }

        /// <summary>
        /// Gets or sets the loyalty card token.
        /// </summary>
        /// <value>The loyalty card token.</value>
        public string LoyaltyCardToken { get; set; }

        /// <summary>
        /// Gets or sets the email.
        /// </summary>
        /// <value>The email.</value>
        public string Email { get; set; }

        /// <summary>
        /// Gets or sets the phone number.
        /// </summary>
        /// <value>The phone number.</value>
        public string PhoneNumber { get; set; }

        /// <summary>
        /// Gets or sets the birthdate.
        /// </summary>
        /// <value>The birthdate.</value>
        public DateTime? Birthdate { get; set; }

        /// <summary>
        /// Gets or sets the street.
        /// </summary>
        /// <value>The street.</value>
        public string Street { get; set; }

        /// <summary>
        /// Gets or sets the city.
        /// </summary>
        /// <value>The city.</value>
        public string City { get; set; }

        /// <summary>
        /// Gets or sets the zip code.
        /// </summary>
        /// <value>The zip code.</value>
        public string ZipCode { get; set; }

        /// <summary>
        /// Gets or sets the zip code city.
        /// </summary>
        /// <value>The zip code city.</value>
        public string ZipCodeCity { get; set; }

        /// <summary>
        /// Gets or sets the prefered language I.
        /// </summary>
        /// <value>The prefered language I.</value>
        public int? PreferedLanguageID { get; set; }

        /// <summary>
        /// Gets or sets the terms and conditions version.
        /// </summary>
        /// <value>The terms and conditions version.</value>
        public short? TermsAndConditionsVersion { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance accept marketing communication.
        /// </summary>
        /// <value><c>true</c> if this instance accept marketing communication; otherwise, <c>false</c>.</value>
        public bool? AcceptMarketingCommunication { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance accept privacy policy.
        /// </summary>
        /// <value><c>true</c> if this instance accept privacy policy; otherwise, <c>false</c>.</value>
		public bool? AcceptPrivacyPolicy { get; set; }

        /// <summary>
        /// Gets or sets the phone country code.
        /// </summary>
        /// <value>The phone country code.</value>
        public string PhoneCountryCode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance link email account.
        /// </summary>
        /// <value><c>true</c> if this instance link email account; otherwise, <c>false</c>.</value>
        public bool? LinkEmailAccount { get; set; }
    }

}
