/*
 * Holds two nullable payment option flags for a card.
 */
using Newtonsoft.Json;

namespace RestaurantApp
{
    public class CardPaymentInformation
    {
        public bool? mbway { get; set; }
        public bool? qrcoderansom { get; set; }
    }
}
