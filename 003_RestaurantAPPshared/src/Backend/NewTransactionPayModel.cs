/*
 * Request body for creating and paying a transaction. It carries store and transaction ids, the
 * ordered products and booked resources, invoice, delivery and loyalty details, and device and
 * client identifiers. Nullable fields let the caller leave a value unset instead of sending 0 or
 * false. PaymentReservation and IsClientUser are plain bools, so they always carry a value and
 * default to false.
 */
using System;
using System.Collections.Generic;
namespace RestaurantApp
{
    public class NewTransactionPayModel
    {
        public long? StoreId { get; set; }
        public long? TransactionId { get; set; }
        public DateTime Date { get; set; }
        /// <summary>
        /// Each product can nest further lines through its Ingredients list.
        /// </summary>
        public List<NewTransactionProductModel> Products { get; set; }
        public List<NewResourceModel> Resources { get; set; }
        public int? PaymentCode { get; set; }
        public string InvoiceTaxNumber { get; set; }
        public string InvoiceName { get; set; }
        public string InvoiceAddress { get; set; }
        public string InvoiceExtraInfo { get; set; }
        public int? Language { get; set; }
        public string Token { get; set; }
        public int? DeliveryType { get; set; }
        public long? DeliveryAddressId { get; set; }
        public bool PaymentReservation { get; set; }
        public Guid? LocalAppId { get; set; }
        public long? ClientID { get; set; }
        public bool IsClientUser { get; set; }
        public String AccumulatorToken { get; set; }
        public String DeviceUID { get; set; }
        public int? Workstation { get; set; }
        public String LoyaltyCard { get; set; }
        public String LoyaltyToken { get; set; }
        /// <summary>
        /// Vouchers to rebate and prizes to rebate are each passed as a single string, not as a
        /// list.
        /// </summary>
        public String LoyaltyVouchersToRebate { get; set; }
        /// <summary>
        /// Money amounts here are decimal, matching the product line values.
        /// </summary>
        public decimal? LoyaltyValueToRebate { get; set; }
        public String LoyaltyExtraInfo { get; set; }
        public decimal? DiscountLoyalty { get; set; }
        public String LoyaltyPrint { get; set; }
        public String LoyaltyPromotionCode { get; set; }
        public String PhoneNumberForNotification { get; set; }
        public DateTime? CreationDate { get; set; }
        public long? DeliveryProviderID { get; set; }
        public string LoyaltyPrizesToRebate { get; set; }
        public String SymelioRequest { get; set; }
        public int? SymelioAccumulator { get; set; }
        public bool? KioskRegister { get; set; }
        public DateTime? DeliveryDate { get; set; }
        public long? DeliverySlotTypeId { get; set; }
        public string ExternalCode { get; set; }
        public long? ProcessID { get; set; }
        public string ClientNameAlias { get; set; }
        public int? CTTOnline { get; set; }
        public bool? UsePaymentGateway { get; set; }
    }
}
