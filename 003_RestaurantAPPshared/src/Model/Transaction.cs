using System;
using System.Collections.Generic;
using System.Linq;

namespace RestaurantApp.Model
{
    /// <summary>
    /// Order information.
    /// </summary>
    public class Transaction : GenericObject
    {
        /// <summary>
        /// Gets or sets the I.
        /// </summary>
        /// <value>The I.</value>
        public long ID { get; set; }

        /// <summary>
        /// Gets or sets the store I.
        /// </summary>
        /// <value>The store I.</value>
        public long StoreID { get; set; }

        /// <summary>
        /// Gets or sets the client I.
        /// </summary>
        /// <value>The client I.</value>
        public long? ClientID { get; set; }

        /// <summary>
        /// Gets or sets the date.
        /// </summary>
        /// <value>The date.</value>
        public string Date { get; set; }

        /// <summary>
        /// Gets or sets the name of the store.
        /// </summary>
        /// <value>The name of the store.</value>
        public string StoreName { get; set; }

        /// <summary>
        /// Date is stored as text and parsed with the current culture on every read. A null or
        /// unparseable value throws.
        /// </summary>
        public DateTime Transaction_Date { get { return DateTime.Parse(Date); } }

        /// <summary>
        /// Gets or sets the total.
        /// </summary>
        /// <value>The total.</value>
        public decimal Total { get; set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>The status.</value>
        public int Status { get; set; }

        /// <summary>
        /// Gets or sets the staging status id.
        /// </summary>
        /// <value>The staging status id.</value>
        public int StagingStatusId { get; set; }

        /// <summary>
        /// Gets or sets the external code.
        /// </summary>
        /// <value>The external code.</value>
        public string ExternalCode { get; set; }

        /// <summary>
        /// Gets or sets the payment method type id.
        /// </summary>
        /// <value>The payment method type id.</value>
        public long? PaymentMethodTypeId { get; set; }

        /// <summary>
        /// Gets or sets the invoice tax number.
        /// </summary>
        /// <value>The invoice tax number.</value>
        public string InvoiceTaxNumber { get; set; }


        /// <summary>
        /// Gets or sets the invoice name.
        /// </summary>
        /// <value>The invoice name.</value>
        public string InvoiceName { get; set; }


        /// <summary>
        /// Gets or sets the invoice address.
        /// </summary>
        /// <value>The invoice address.</value>
        public string InvoiceAddress { get; set; }

        /// <summary>
        /// Gets or sets the invoice extra information.
        /// </summary>
        /// <value>The invoice extra information.</value>
        public string InvoiceExtraInfo { get; set; }

        /// <summary>
        /// Gets or sets the external accumulator.
        /// </summary>
        /// <value>The external accumulator.</value>
        public string ExternalAccumulator { get; set; }

        /// <summary>
        /// Gets or sets the external process I.
        /// </summary>
        /// <value>The external process I.</value>
        public long? SymeLioProcessID { get; set; }

        /// <summary>
        /// Gets or sets the cancelation reason.
        /// </summary>
        /// <value>The cancelation reason.</value>
        public string CancelationReason { get; set; }

        /// <summary>
        /// Gets or sets the type of the delivery.
        /// </summary>
        /// <value>The type of the delivery.</value>
        public Cart.DeliveryTypeEnum DeliveryType { get; set; }

        /// <summary>
        /// Gets or sets the store entity image url.
        /// </summary>
        /// <value>The store entity image url.</value>
        public string StoreEntityImageUrl { get; set; }

        /// <summary>
        /// Gets or sets the products.
        /// </summary>
        /// <value>The products.</value>
        public List<TransactionItem> Products { get; set; }

        /// <summary>
        /// Values mirror the numeric Status codes, so renumbering changes how stored codes are
        /// read.
        /// </summary>
        public enum StatusEnum
        {
            PaymentInStore = 1,
            Paid = 2,
            Canceled = 3,
            WaitPayment = 4,
            PaymentReserved = 5
        }

        public StatusEnum TransactionStatus
        {
            // The cast does not validate. An unknown code yields an unnamed StatusEnum value.
            get { return ((StatusEnum)this.Status); }
        }

        /// <summary>
        /// These values are compared with StagingStatusHistory.TransactionStagingStatusId to find
        /// each step's date.
        /// </summary>
        public enum TransactionStagingStatusEnum
        {
            Pending = 1,
            Approved = 2,
            Refused = 3,
            Ready = 4,
            Devivered = 5
        }

        /// <summary>
        /// Gets or sets the staging status history.
        /// </summary>
        /// <value>The staging status history.</value>
        public List<StagingStatusHistory> StagingStatusHistory { get; set; }

        /// <summary>
        /// Gets the staging status history.
        /// </summary>
        /// <returns>The staging status history.</returns>
        /// <param name="status">Status.</param>
        private DateTime? GetStagingStatusHistory(int status)
        {
            // No history means none of the step dates is known.
            if (this.StagingStatusHistory == null || this.StagingStatusHistory.Count == 0)
                return null;

            // If a status appears more than once, the first entry in list order wins.
            var sh = this.StagingStatusHistory.Where(x => x.TransactionStagingStatusId == status).FirstOrDefault();
            // An empty CreationDate is treated as no date.
            if (sh == null || sh.CreationDate.Length == 0)
                return null;

            // Parsed with the current culture, so the text must match it.
            return DateTime.Parse(sh.CreationDate);
        }

        /// <summary>
        /// Gets or sets the short transaction I.
        /// </summary>
        /// <value>The short transaction I.</value>
        public string ShortTransactionId { get; set; }

        /// <summary>
        /// Gets the approve date.
        /// </summary>
        /// <value>The approve date.</value>
        public DateTime? ApproveDate { get => GetStagingStatusHistory((int)TransactionStagingStatusEnum.Approved); }

        /// <summary>
        /// Gets the ready date.
        /// </summary>
        /// <value>The ready date.</value>
        public DateTime? ReadyDate { get => GetStagingStatusHistory((int)TransactionStagingStatusEnum.Ready); }

        /// <summary>
        /// Gets the delivered date.
        /// </summary>
        /// <value>The delivered date.</value>
        public DateTime? DeliveredDate { get => GetStagingStatusHistory((int)TransactionStagingStatusEnum.Devivered); }
    }

    /// <summary>
    /// Transaction item.
    /// </summary>
    public class TransactionItem : GenericObject
    {
        /// <summary>
        /// Gets or sets the product I.
        /// </summary>
        /// <value>The product I.</value>
        public long ProductId { get; set; }

        /// <summary>
        /// Gets or sets the quantity.
        /// </summary>
        /// <value>The quantity.</value>
        public decimal Quantity { get; set; }

        /// <summary>
        /// Gets or sets the total.
        /// </summary>
        /// <value>The total.</value>
        public decimal Total { get; set; }

        /// <summary>
        /// Gets or sets the name of the product.
        /// </summary>
        /// <value>The name of the product.</value>
        public string ProductName { get; set; }

        /// <summary>
        /// Gets or sets the original name of the product.
        /// </summary>
        /// <value>The original name of the product.</value>
        public string OriginalName { get; set; }

        /// <summary>
        /// Gets or sets the line.
        /// </summary>
        /// <value>The line.</value>
        public int? Line { get; set; }

        /// <summary>
        /// Gets or sets the parent line.
        /// </summary>
        /// <value>The parent line.</value>
        public int? ParentLine { get; set; }

        /// <summary>
        /// Gets or sets the type of the link.
        /// </summary>
        /// <value>The type of the link.</value>
        public short? LinkType { get; set; }

        /// <summary>
        /// Kind of link to the parent line: a menu choice (Div) or an ingredient change (Modifier).
        /// </summary>
        public enum TypeEnum
        {
            /// <summary>
            /// Values come from LinkType, and a null LinkType maps to 0, which is not a named
            /// member.
            /// </summary>
            Div = 1,
            Modifier = 2
        }

        /// <summary>
        /// Gets the type of the link.
        /// </summary>
        public TypeEnum Type { get { return (TypeEnum)LinkType.GetValueOrDefault(); } }

        /// <summary>
        /// Gets or sets whether the line only changes the price of its parent line.
        /// </summary>
        public bool ChangePrice { get; set; }

        /// <summary>
        /// Gets the name of the product.
        /// </summary>
        /// <returns>The product name.</returns>
        public string GetProductName()
        {
            // A blank or whitespace-only ProductName falls back to OriginalName, which may itself
            // be null.
            if (!string.IsNullOrWhiteSpace(ProductName))
                return ProductName;
            else
                return OriginalName;
        }
    }

    /// <summary>
    /// Staging status history.
    /// </summary>
    public class StagingStatusHistory
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the transaction.
        /// </summary>
        /// <value>The transaction.</value>
        public int TransactionId { get; set; }

        /// <summary>
        /// Gets or sets the transaction staging status.
        /// </summary>
        /// <value>The transaction staging status.</value>
        public int TransactionStagingStatusId { get; set; }

        /// <summary>
        /// Gets or sets the name of the staging status.
        /// </summary>
        /// <value>The name of the staging status.</value>
        public string StagingStatusName { get; set; }

        /// <summary>
        /// Gets or sets the creation date.
        /// </summary>
        /// <value>The creation date.</value>
        public string CreationDate { get; set; }
    }
}
