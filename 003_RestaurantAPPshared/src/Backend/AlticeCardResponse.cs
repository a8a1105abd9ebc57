/*
 * Plain data shapes for a card-payment record. AlticeResponse holds the transaction's amounts,
 * status, dates, confirm and cancel URLs and notes. It nests an AlticeCardResponse for the card
 * used and an AlticeMerchantResponse for the merchant. None of the classes has behaviour.
 */
using System;

namespace RestaurantApp
{
    public class AlticeResponse
    {
        public AlticeCardResponse card { get; set; }
        public string cardsecure_url_confirm { get; set; }
        public string cardsecure_url_cancel { get; set; }
        public string currency { get; set; }
        public string id { get; set; }
        public string ipaddress { get; set; }
        public string ext_invoiceid { get; set; }
        public string type { get; set; }
        public string channel { get; set; }
        public DateTime modified_date { get; set; }
        public string notes { get; set; }
        public string user_notes { get; set; }
        /// <summary>
        /// Items are typed as object, so the element shape is left open.
        /// </summary>
        public object[] items { get; set; }
        public bool refundable { get; set; }
        /// <summary>
        /// fee, amount and amount_net are float rather than decimal, so they hold binary
        /// approximations of money values.
        /// </summary>
        public float fee { get; set; }
        public float amount { get; set; }
        public float amount_net { get; set; }
        public AlticeMerchantResponse merchant { get; set; }
        public DateTime date { get; set; }
        public string method { get; set; }
        public string status { get; set; }
    }


    public class AlticeCardResponse
    {
        public string token { get; set; }
        public string last4 { get; set; }
        public string type { get; set; }
        /// <summary>
        /// The validity date is kept as text and is not parsed here, separate from the expired
        /// flag.
        /// </summary>
        public string valdate { get; set; }
        public bool expired { get; set; }
    }

    public class AlticeMerchantResponse
    {
        public string id { get; set; }
        public string name { get; set; }
        public string email { get; set; }
    }
}
