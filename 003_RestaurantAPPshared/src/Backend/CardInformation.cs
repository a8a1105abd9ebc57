/*
 * Data held for a loyalty card. CardInformation carries balances, vouchers, prizes, fixed
 * promotions and fiscal and delivery details, and Voucher, Prize and StorePromotion describe the
 * listed items. Only Voucher has logic: a read-only enum view of its numeric type.
 */
using System;
using System.Collections.Generic;
using RestaurantApp.Model;

namespace RestaurantApp
{
    public class CardInformation
    {
        /// <summary>
        /// None is 0, so a CardInformation whose AuthorizationType was never set reads as None.
        /// </summary>
        public enum AuthorizationTypeEnum
        {
            None = 0,
            Cellphone = 1,
            Pin = 2
        }

        public string CardNumberOriginal { get; set; }
        public string CardNumber { get; set; }
        public decimal MoneyBalance { get; set; }
        public int PointsBalance { get; set; }
        /// <summary>
        /// The lists start out null, because nothing in these classes creates them.
        /// </summary>
        public List<Voucher> Vouchers { get; set; }
        public string Token { get; set; }
        public string ExtraInfo { get; set; }
        public string TaxNumber { get; set; }
        public bool AllowPartialVouchersRebate { get; set; }
        public bool AllowPartialBalanceRebate { get; set; }
        public AuthorizationTypeEnum AuthorizationType { get; set; }
        /// <summary>
        /// Nullable, so a missing point count stays distinct from zero.
        /// </summary>
        public int? TransactionPoints { get; set; }
        public List<Prize> Prizes { get; set; }
        public string FiscalName { get; set; }
        public string FiscalAddress { get; set; }
        public string FiscalAddressPostalcode { get; set; }
        public string FiscalAddressCity { get; set; }
        public string DeliveryAddress { get; set; }
        public string DeliveryAddressPostalcode { get; set; }
        public string DeliveryAddressCity { get; set; }
        public string DeliveryAddressPhone { get; set; }
        public string DeliveryEmail { get; set; }
        /// <summary>
        /// Both fields are nullable, so null means "not given" rather than false or 0.
        /// </summary>
        public bool? PrintPointsWithoutConversionFactor { get; set; }
        public int? PointsWithoutConversionFactor { get; set; }
        public List<StorePromotion> PromotionsFixed { get; set; }
    }

    public class Voucher
    {
        public enum VoucherTypeEnum
        {
            Money = 1,
            Percentage = 2,
            Product = 3
        }

        public string ID { get; set; }
        public decimal Value { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// The validity bounds are strings and are never parsed here.
        /// </summary>
        public string ValidFrom { get; set; }
        public string ValidTo { get; set; }
        public bool Selected { get; set; }
        /// <summary>
        /// Raw numeric type, which VoucherType reads as an enum.
        /// </summary>
        public int Type { get; set; }
        /// <summary>
        /// Casts Type without checking it. 1, 2 and 3 map to Money, Percentage and Product, and any
        /// other number, for example 0, gives an unnamed enum value instead of an error.
        /// </summary>
        public VoucherTypeEnum VoucherType
        {
            get { return (VoucherTypeEnum)Type; }
        }
    }

    public class Prize
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public decimal DiscountValue { get; set; }
    }

    public class StorePromotion
    {
        public long COD_PROMO { get; set; }
        public string NOME { get; set; }
        public string DESCRICAO { get; set; }
        /// <summary>
        /// The store link is nullable, while the two store codes beside it are plain strings.
        /// </summary>
        public long? BOOKING_LOJA_ID { get; set; }
        public string COD_LOJA { get; set; }
        public string COD_LOJA_RESTRICAO { get; set; }
    }
}
