/*
 * Declares the enumerations nested in the partial Cart class for cart status, payment result,
 * discount, delivery, cart type and validation result, along with event argument types for cart
 * and loyalty changes and plain holders for card, token, delivery, payment status, menu progress
 * and reservation data. Most types only carry values set by callers. The behaviour is limited to
 * the event argument constructors, which choose which properties get filled, and to
 * CurrentMenu.IsComplete, which compares the current menu level with the total level count.
 * Several enumerations give more than one name to the same number, so those names compare equal.
 */
using System;
using System.Collections.Generic;
using RestaurantApp.Model;
using System.Net.Http;
using Xamarin.Essentials;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RestaurantApp
{
    public partial class Cart : Model.GenericObject
    {
        /// <summary>
        /// Values start at 1, so default(StatusCartEnum), which is 0, matches no named member.
        /// </summary>
        public enum StatusCartEnum
        {
            InProgress = 1,
            ValidationOk = 2,
            ValidationNotOk = 3,
            WaitingForPayment = 4,
            PaymentOK = 5,
            PaymentNotOK = 6,
            PaymentBegins = 7
        }

        /// <summary>
        /// wait is 0, so a PaymentResult that is never assigned reads as wait.
        /// </summary>
        public enum PaymentResult
        {
            wait = 0,
            success = 1,
            rejected = 2
        }

        public enum DiscountTypeEnum
        {
            Percentage = 1,
            Value = 2
        }

        /// <summary>
        /// NONE shares 0 with Undefined, Takeaway shares 2 with TakeAway and Local shares 4 with
        /// DeliverHere. These pairs compare equal, and ToString on such a value may return either
        /// name.
        /// </summary>
        public enum DeliveryTypeEnum
        {
            Undefined = 0,
            NONE = Undefined,
            TableReservation = 1,
            TakeAway = 2,
            Takeaway = TakeAway,
            Delivery = 3,
            DeliverHere = 4,
            Local = DeliverHere,
            Restaurant = 5
        }

        public enum CartTypeEnum
        {
            /// <summary>
            /// Products is 0, so it is the default for an unassigned CartTypeEnum.
            /// </summary>
            Products = 0,
            Resources = 1,
            GetLoyaltySubscription = 2
        }

        /// <summary>
        /// Codes fall into numeric ranges: 0 to 26 general results, 900 to 902 loyalty, 1001 to
        /// 1100 the Ingelink entries, and 1900 upward the NFC entries.
        /// </summary>
        public enum ValidationResult
        {
            NOTOK = 0,
            OK = 1,
            TotalIsGreater = 2,
            TotalIsLess = 3,
            InvalidProducts = 4,
            StoreCommunicationFailure = 5,
            PaymentFailed = 6,
            PaymentFailedMBWAYAliasUnknown = 7,
            PaymentFailedMBWAYOperationDeclined = 8,
            MinimumValueError = 9,
            ErrorReservationBusinessHour = 10,
            ErrorReservation = 11,
            ErrorUser = 12,
            DeliveryTypeNotDefined = 13,
            InvalidZipCode = 14,
            CommunicationFailure = 15,
            InvalidQRCode = 16,
            MaxRerquests = 17,
            NoStockAvailable = 18,
            QuantityChanged = 19,
            ErrorEmployeeNotClockIn = 20,
            ProductNotAvailable = 21,
            TransactionAlreadyPaid = 22,
            BulkInsertValidationError = 23,
            InvalidAccumulator = 24,
            InvalidEmployee = 25,
            TableLocked = 26,
            LoyaltyProductNotAvailable = 900,
            LoyaltyVoucherUsed = 901,
            LoyaltyVoucherInvalid = 902,
            IngelinkErrorNoAnswerFromPinpad = 1001,
            IngelinkErrorInvalidRequestAmountStringLength = 1002,
            IngelinkErrorInvalidRequestOperationType = 1003,
            IngelinkErrorInvalidCommunicationPort = 1004,
            IngelinkErrorInvalidReference = 1005,
            IngelinkErrorInvalidRequestAmountValue = 1006,
            IngelinkErrorInvalidRequestExtradata = 1007,
            IngelinkErrorInvalidRequestService = 1008,
            IngelinkErrorInvalidConfigurationDat = 1009,
            IngelinkErrorTransactionRejectedByPinpad = 1010,
            IngelinkErrorWrongPIN = 1011,
            IngelinkErrorTransactionNotCompleted = 1012,
            IngelinkErrorTimeout = 1013,
            IngelinkErrorRequestOperationTypeRejectedByPinpad = 1014,
            IngelinkErrorTransactionNotPerformed = 1015,
            IngelinkErrorTransactionRejectedByHost = 1016,
            IngelinkErrorDuplicatePayment = 1017,
            IngelinkErrorOutOfServicePeriodClosed = 1018,
            IngelinkErrorCurrencyCodeError = 1019,
            IngelinkErrorConfirmProductDelivery = 1020,
            IngelinkErrorReadingCardError = 1021,
            IngelinkErrorClosingPeriodRequired = 1022,
            IngelinkErrorPendingAuthorizations = 1023,
            IngelinkErrorCheckTicketInformationServicePayment = 1024,
            IngelinkErrorConfigurationDatNotFound = 1050,
            IngelinkErrorPrivateLabelChoosePaymentOption = 1077,
            IngelinkErrorTimeoutAfterCorrectReceptionSIBSMessage = 1098,
            IngelinkErrorTicketNotPrintedAfterTransactionChain = 1099,
            IngelinkErrorAnotherIngelinkProcessAlreadyRunning = 1100,
            /// <summary>
            /// NFCErrorOffset is hidden from the debugger's variable view. Each NFC code after it
            /// is this base plus a small number, for example NFCDeviceDisconnectedError is 1900 + 1
            /// = 1901. The numbering skips 1902, 1908, 1923 and 1924.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            NFCErrorOffset = 1900,
            NFCDeviceDisconnectedError = 1901,
            NFCInvalidICCError = 1903,
            NFCCardInitializationError = 1904,
            NFCAuthenticationError = 1905,
            NFCDeviceInitilizationTimeoutError = 1906,
            NFCDeviceBusyError = 1907,
            NFCOperationTimeoutError = 1909,
            NFCICCChipError = 1910,
            NFCInsufficientFundsError = 1911,
            NFCOperationCancelledError = 1912,
            NFCDataTransmissionSynchronizationError = 1913,
            NFCExpiredCardError = 1914,
            NFCCardReadError = 1915,
            NFCChipWriteError = 1916,
            NFCDataLoadingError = 1917,
            NFCDataSavingError = 1918,
            NFCNoValidDataError = 1919,
            NFCNoTagDataError = 1920,
            NFCDisabledError = 1921,
            NFCUnknownError = 1922,
            NFCBlankICCError = 1925,
            // Names of the app (002) for the values above
            Success = OK,
            /// <summary>
            /// These aliases equal OK (1) and the following three equal NOTOK (0). A switch
            /// therefore cannot hold case labels for both OK and Ok, because the compiler rejects
            /// duplicate case values.
            /// </summary>
            Ok = OK,
            Valid = OK,
            OnGoing = OK,
            None = NOTOK,
            Unknown = NOTOK,
            Errors = NOTOK,
            /// <summary>
            /// All three names equal TransactionAlreadyPaid (22), so once a result is stored as a
            /// number, the code cannot tell these outcomes apart.
            /// </summary>
            NoNeedPayment = TransactionAlreadyPaid,
            PayedWithPresentialPayCard = TransactionAlreadyPaid,
            PaymentOrderPaidButFailedToConfirm = TransactionAlreadyPaid
        }
    }

    /// <summary>
    /// Carries the kind of change plus, when known, the product and cart item involved. Which of
    /// these are filled depends on the constructor used.
    /// </summary>
    public class CartChangedEventArgs : EventArgs
    {
        public enum ChangeTypes
        {
            Added,
            Modified,
            Removed,
            Clean
        }

        public ChangeTypes ChangeType { get; private set; }

        public Model.SectionProductObject ProductChanged { get; private set; }

        public CartItem CartItemChanged { get; private set; }

        public CartChangedEventArgs(ChangeTypes changeType, Model.SectionProductObject product)
        {
            ChangeType = changeType;
            ProductChanged = product;
        }

        /// <summary>
        /// Chains to the product constructor by reading cartItem.Product first, so a null cartItem
        /// throws NullReferenceException. CartItemChanged is assigned only after ProductChanged.
        /// </summary>
        public CartChangedEventArgs(ChangeTypes changeType, CartItem cartItem) : this(changeType, cartItem.Product)
        {
            CartItemChanged = cartItem;
        }

        /// <summary>
        /// Used for changes tied to no single item, such as Clean. ProductChanged and
        /// CartItemChanged stay null.
        /// </summary>
        public CartChangedEventArgs(ChangeTypes changeType)
        {
            ChangeType = changeType;
        }
    }

    /// <summary>
    /// Every constructor sets CurrentManager and only some of the other properties. Unset ones keep
    /// their defaults: CardNumber null, ValueToUse 0 and PayMethodStore null. The public setters
    /// let handlers fill or change them afterwards.
    /// </summary>
    public class LocalLoyaltyEventArgs : EventArgs
    {
        public string CardNumber { get; set; }
        public Manager CurrentManager { get; set; }
        public decimal ValueToUse { get; set; }
        public Model.PaymentMethodStore PayMethodStore { get; set; }

        public LocalLoyaltyEventArgs(Manager currentManager)
        {
            this.CurrentManager = currentManager;
        }

        public LocalLoyaltyEventArgs(string cardNumber, Manager currentManager)
        {
            this.CardNumber = cardNumber;
            this.CurrentManager = currentManager;
        }

        public LocalLoyaltyEventArgs(Manager currentManager, Model.PaymentMethodStore payMethodStore)
        {
            this.CurrentManager = currentManager;
            this.PayMethodStore = payMethodStore;
        }

        public LocalLoyaltyEventArgs(string cardNumber, decimal valueToUse, Manager currentManager)
        {
            this.CardNumber = cardNumber;
            this.CurrentManager = currentManager;
            this.ValueToUse = valueToUse;
        }
    }

    public class LoyaltyChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The setter is private, so the card value is fixed once the constructor has run.
        /// </summary>
        public string LoyaltyCard { get; private set; }

        public LoyaltyChangedEventArgs(string loyaltyCard)
        {
            LoyaltyCard = loyaltyCard;
        }
    }

    public class CreditCard
    {
        public long StoreId { get; set; }
        public string SourceId { get; set; }
        public string CustomerId { get; set; }
        public string Description { get; set; }
        public string ShortCardNumber { get; set; }
        public string BankEntity { get; set; }
        /// <summary>
        /// Nullable, so a missing default flag (null) is kept distinct from an explicit false.
        /// </summary>
        public bool? IsDefault { get; set; }
        public DateTime ExpireDate { get; set; }
    }

    public class PayPalToken
    {
        public long StoreID { get; set; }
        public string Email { get; set; }
        public string Token { get; set; }
    }

    public class MBWayToken
    {
        public string Token { get; set; }
        public decimal NewTotal { get; set; }
        public string Description { get; set; }
    }
    
    public class CartDelivery
    {
        public Address Address { get; set; }
        public string Notes { get; set; }

        /// <summary>
        /// The nullable fields let the absence of a date, slot type or provider be kept as null
        /// instead of a zero or minimum value.
        /// </summary>
        public DateTime? Date { get; set; }
        public int? DeliverySlotTypeId { get; set; }
        public long? DeliveryProviderID { get; set; }

        public string ClientName { get; set; }
        public string ClientEmailAddress { get; set; }
        public string ClientPhoneNumber { get; set; }
    }

    public class PaymentStatusResponse
    {
        public long TransactionId { get; set; }
        /// <summary>
        /// Paid is a plain bool, so it reads false both when the transaction is unpaid and when the
        /// value was never set.
        /// </summary>
        public bool Paid { get; set; }
        public string LatestResultCode { get; set; }
        public bool Reservation { get; set; }

        public string ShortTransactionId { get; set; }
        public string Token { get; set; }
        public decimal Value { get; set; }
        public string ClientReference { get; set; }
    }

    public class SavedLoyaltyToken
    {
        public long StoreID { get; set; }
        public string LoyaltyToken { get; set; }
        public string LocalAppID { get; set; }
        public string LoyaltyCard { get; set; }
    }

    /// <summary>
    /// Tracks how far one cart item, identified by ItemId, has moved through the levels of a
    /// SectionProductMenu. NextProductsAllow holds the products allowed at the next step.
    /// </summary>
    class CurrentMenu
    {
        public Guid ItemId { get; set; }
        public int CurrentLevelMenu { get; set; }
        public SectionProductMenu Menu { get; set; }
        public List<SectionProductObject> NextProductsAllow { get; set; }

        /// <summary>
        /// Total number of levels
        /// </summary>
        public int Levels { get; set; }

        /// <summary>
        /// The list is created here so callers can add to NextProductsAllow without checking for
        /// null.
        /// </summary>
        public CurrentMenu()
        {
            NextProductsAllow = new List<SectionProductObject>();
        }

        /// <summary>
        /// Returns true only on exact equality. With Levels 3, CurrentLevelMenu 2 gives false and 3
        /// gives true. A level that has gone past the total, such as 4, also gives false, so level
        /// counting must stop at Levels.
        /// </summary>
        public bool IsComplete()
        {
            return Levels == CurrentLevelMenu;
        }
    }

    class CartReservation
    {
        public string Name { get; set; }
        public DateTime Date { get; set; }
        /// <summary>
        /// People is a short, so it holds at most 32767.
        /// </summary>
        public short People { get; set; }
        public string Notes { get; set; }
    }
}
