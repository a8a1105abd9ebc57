/*
 * Holds the client's profile fields, and GetJson turns every public property of the object into
 * JSON with Json.NET.
 */
using Newtonsoft.Json;

namespace RestaurantApp.Model
{
    /// <summary>
    /// Profile of the logged in client (api/client), sent back whole to api/client/update.
    /// </summary>
    public class UserProfile
    {
        public enum SexEnum
        {
            Male,
            Female,
            Undefined
        }

        public long ClientID { get; set; }
        public string Name { get; set; }
        public string PhoneNumber { get; set; }
        public string Street { get; set; }
        public string Image { get; set; }
        public string ExternalCardID { get; set; }
        public int PreferedLanguageID { get; set; }
        public short? TermsAndConditionsVersion { get; set; }

        public string GetJson()
        {
            // With Json.NET's default settings, property names stay as declared and a null string
            // or TermsAndConditionsVersion is written as null rather than left out.
            return JsonConvert.SerializeObject(this);
        }
    }
}
