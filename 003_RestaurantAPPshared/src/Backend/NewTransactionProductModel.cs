/*
 * One product line of a transaction. It holds its ingredients as nested lines of the same type, so
 * the lines form a tree. ID and ParentID are nullable, money values are decimal, and PVPValue and
 * DiscountLoyalty stay null when unset.
 */
using System.Collections.Generic;
namespace RestaurantApp
{
    public class NewTransactionProductModel
    {
        public int? ID { get; set; }
        public int? ParentID { get; set; }
        public long ProductId { get; set; }
        public string ProductName { get; set; }
        public int Quantity { get; set; }
        public decimal Value { get; set; }
        public decimal TotalMenu { get; set; }
        public decimal DiscountValue { get; set; }
        public long? PromotionId { get; set; }
        public int? ExternalDiscountGroup { get; set; }
        public string ExternalName { get; set; }
        public string ExternalId { get; set; }
        public long? ProductFamilyID { get; set; }
        public decimal? DiscountLoyalty { get; set; }
        public List<NewTransactionProductModel> Ingredients { get; set; }
        public decimal? PVPValue { get; set; }
        public string Observations { get; set; }
    }
}
