using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using RestaurantApp.Model;
using Xamarin.Essentials;
using Newtonsoft.Json;

using System.Timers;
using StorageUtils;
using System.Security.Cryptography;

namespace RestaurantApp
{
    /// <summary>
    /// Container for items (products or resources). The Cart is usually associated with a single Store.
    /// </summary>
    public partial class Cart : GenericObject
    {
        /// <summary>
        /// List of items displayed in the cart.
        /// If a cart line is grouped, then it'll be represented in this list as a single line, but internally it could be more than one item.
        /// </summary>
        public List<CartResourceItem> ResourcesParsed;

        /// <summary>
        /// Backing field for LoyaltyToken. Its setter also persists the value outside the cart.
        /// </summary>
        private string _loyaltyToken;
        internal Manager manager;

        /// <summary>
        /// Raised when certain changes occur, including:
        /// new/removed items;
        /// payment activity;
        /// loyalty actions.
        /// </summary>
        public event EventHandler<CartChangedEventArgs> CartChanged;

        /// <summary>
        /// Raised after sending a payment request to server
        /// </summary>
        public event EventHandler PaymentCompleted;

        /// <summary>
        /// Raised whenever a new loyatly code is introduced
        /// </summary>
        public event EventHandler<LoyaltyChangedEventArgs> LoyaltyChanged;

        /// <summary>
        /// Raised whenever a need is identified to call the PIN validation system (enough vouchers to rebate and a secure system) if the PIN has still not been authorized
        /// </summary>
        public event EventHandler<LocalLoyaltyEventArgs> LocalLoyaltySetLoyaltyCard;
        public event EventHandler<LocalLoyaltyEventArgs> LocalLoyaltyAbortLoyalty;
        public event EventHandler<LocalLoyaltyEventArgs> LocalLoyaltyApplyLoyalty;
        public event EventHandler<LocalLoyaltyEventArgs> LocalLoyaltyObtainCardValueUseAuthorization;
        public event EventHandler<LocalLoyaltyEventArgs> LocalLoyaltyValidatePIN;
        public event EventHandler<LocalLoyaltyEventArgs> LocalLoyaltyApplyLoyaltyForMB;

        #region  Codigo com a dependencia do Manager

        public CartDelivery delivery { get; set; }

        /// <summary>
        /// Type of service/delivery. Also influences the prices of items.
        /// Default value: Take Away
        /// </summary>
        public Cart.DeliveryTypeEnum DeliveryType { get; set; }

        /// <summary>
        /// Telephone number to which a confirmation SMS should be sent
        /// </summary>
        public string PhoneNumberForNotification { get; set; }

        /// <summary>
        /// Global discount percentage.
        /// Setting this value can also have an effect in the DiscountValue.
        /// </summary>
        public decimal Discount { get; set; }

        public decimal DiscountValue { get; set; }

        /// <summary>
        /// Sum of other discounts on line level
        /// </summary>
        public decimal DiscountLoyalty { get; set; }

        public decimal DiscountInPercentage { get; set; }

        public decimal DiscountLoyaltyPaymethod { get; set; }

        /// <summary>
        /// Service/delivery date and time. Also affects restrictions on products ordered.
        /// Default value: Now (only if strictly necessary)
        /// </summary>
        public DateTime? Date { get; private set; }

        public DateTime? OrderDateTime { get; private set; }

        /// <summary>
        /// Client's internal number. It can be used to apply certain restrictions on the products ordered.
        /// </summary>
        public long? ClientID { get; private set; }

        /// <summary>
        /// Indicates if the client is identified as a client user.
        /// </summary>
        public bool IsClientUser { get; private set; }

        /// <summary>
        /// Workstation identifier, to be used by the backend.
        /// </summary>
        public int? Workstation { get; private set; }

        /// <summary>
        /// Form of calculating the global discount. Possible values:
        /// percentage: the DiscountValue will be calculated as a percentage of the Total for products (without discounts and loyalty); 
        /// subtraction: the DiscountValue will not be changed.
        /// </summary>
        public DiscountTypeEnum DiscountType { get; set; }

        /// <summary>
        /// True if the payment method used is associated with a taxpayer number (e.g. entering a 
        /// private taxpayer number/obtaining it though NFC).
        /// </summary>
        public bool UseLoyaltyTaxNumber { get; set; }

        /// <summary>
        /// Used internally to store the contents sent to Symelio for payment.
        /// </summary>
        public String SymeLioRequest { get; set; }

        public String SymelioAccumulator { get; set; }


        /// <summary>
        /// Active (to be confirmed) process id on server
        /// </summary>
        public Int64? ProcessID { get; set; }

        /// <summary>
        /// incremental id for items added
        /// </summary>
        public int ItemsID { get; set; }

        /// <summary>
        /// Unique identifier of the cart/order.
        /// </summary>
        public Guid ID { get; private set; }

        /// <summary>
        /// Number of lines in the cart.
        /// </summary>
        public int LineCount { get; set; }

        /// <summary>
        /// All the lines in the cart (available only for carts with type Products).
        /// </summary>
        public List<CartItem> Lines { get; private set; }

        /// <summary>
        /// List of items displayed in the cart.
        /// If a cart line is grouped, then it'll be represented in this list as a single line, but internally it could be more than one item.
        /// </summary>
        public List<CartItem> LinesParsed { get; set; }

        /// <summary>
        /// All the reservations in the cart (available only for carts with type Resources).
        /// </summary>
        public List<CartResourceItem> Resources { get; private set; }

        /// <summary>
        /// Client tax number, used for invoices.
        /// </summary>
        public string ClientTaxNumber { get; set; }

        /// <summary>
        /// Client name, used for invoices.
        /// </summary>
        public string clientName { get; set; }

        /// <summary>
        /// Client address, used for invoices. Fuel only.
        /// </summary>
        public string clientAddress { get; set; }

        /// <summary>
        /// Client extra info used in all invoices, also sent to backend
        /// </summary>
        public string ClientExtraInfo { get; set; }

        public string ClientLoyaltyCard { get; set; }
        private string _LoyaltyCard { get; set; }
        /// <summary>
        /// Loyalty code. If no loyalty code was scanned with the reader or (introduced) or scanned with the camera, the value will me an empty string.
        /// Raises the LoyaltyChanged event.
        /// This value is shown in the automatically generated txt for prints within the comment
        /// </summary>
        public string LoyaltyCard
        {
            get
            {
                return _LoyaltyCard;
            }
            set
            {
                _LoyaltyCard = value;
                LoyaltyChanged?.Invoke(this, new LoyaltyChangedEventArgs(_LoyaltyCard));
            }
        }

        /// <summary>
        /// Label to be printed after a loyalty code is read.
        /// This value is filled when ValidateLoyalty status with valid
        /// </summary>
        public string LoyaltyPrint { get; set; }

        /// <summary>
        /// Identifier of the Loyalty gateway received after validating the loyalty code.
        /// This value is used to determine if the loyalty should be applied from the backend.
        /// </summary>
        public int? LoyaltySistemGateway { get; set; }

        /// <summary>
        /// Loyalty promotion code. When the loyalty process is done with a promotion code, it should be stored here.
        /// It should also be set via a Symelio request when rebates were analysed and the code was returned.
        /// </summary>
        public string LoyaltyPromotionCode { get; set; }

        public decimal? LoyaltyValueToRebate { get; set; }

        /// <summary>
        /// Used for Loyalty information for backends
        /// </summary>
        public string LoyaltyExtraInfo { get; set; }

        /// <summary>
        /// Prizes to be rebated
        /// </summary>
        public List<string> LoyaltyPrizesToRebate { get; set; }

        /// <summary>
        /// Information about the current loyalty card
        /// </summary>
        public CardInformation LoyaltyCardInformation { get; set; }

        /// <summary>
        /// Payment method chosen for a cart. The payment method changes the prices of the cart items.
        /// </summary>
        public RestaurantApp.Model.PaymentMethodStore PayMethod { get; set; }

        /// <summary>
        /// Indicates the status of the cart regarding changes and payment. Read-only.
        /// Use StatusChanged event to get notified.
        /// </summary>
        public StatusCartEnum StatusCart { get; private set; }

        /// <summary>
        /// Number of the request in use for the current payment.
        /// </summary>
        public long? RequestNumber { get; private set; }

        /// <summary>
        /// Number of the transaction in use for the current payment.
        /// </summary>
        public long? TransactionId { get; set; }

        /// <summary>
        /// Id of the payment operation being processed in the backend.
        /// </summary>
        public string ExternalAccumulator { get; set; }

        /// <summary>
        /// Id of the payment being processed
        /// </summary>
        public long? CurrentPaymentId { get; set; }

        /// <summary>
        /// Authenticated user performing the order
        /// </summary>
        public String Usertoken { get; set; }

        /// <summary>
        /// Phone number of the MBWay requester
        /// </summary>
        public string MBWayPhone { get; set; }

        /// <summary>
        /// Short transaction number from server
        /// </summary>
        public string ShortTransactionId { get; set; }

        /// <summary>
        /// True if the cart is running on a Kiosk, or false if it's not.
        /// </summary>
        public bool IsKiosk { get; set; }

        /// <summary>
        /// Alias, Fiscal name that will appear in the receipt/invoice
        /// </summary>
        public string ClientNameAlias { get; set; }

        /// <summary>
        /// Is a cart online
        /// </summary>
        public int? CTTOnline { get; set; }

        /// <summary>
        /// Property to store a message with the last cart validation result
        /// </summary>
        public string LastValidationMessage { get; set; }

        public bool LoadSuccess { get; private set; }

        /// <summary>
        /// true if the cart/order is with packaging (takeaway) and you want to get the tax for it
        /// false if it's without packaging (eat-in), so customers want to eat in the restaurant and don't need a tax for packaging
        /// </summary>
        public bool PackagingTax { get; set; }

        public int PackagingValidation { get; set; }

        /// <summary>
        /// Number of EPAY payment tries from this cart
        /// </summary>
        public int PaymentAttempts { get; set; } = 0;

        /// <summary>
        /// True if cart is recalculating products
        /// </summary>
        public bool IsRecalculating { get; set; }
        public bool LoyaltyRebateUseAuthorized { get; set; }
        public PinResponse LoyaltyPinAuthorized { get; set; }

        /// <summary>
        /// Data obtained from the backend by CSP to indicate the type of document that can be presented
        /// If no value is sent, then no main document type invoice / invoice receipt
        /// The custom document must be sent as soon as the application is loaded (for a case with only one document type)
        /// Or it should be RefreshCSPData
        /// </summary>
        public List<DocExtra> HeaderExtras { get; set; }

        /// <summary>
        /// Promotion code to get the prize fixed
        /// </summary>
        public long? LoyaltyPromoFixedCode { get; set; }

        /// <summary>
        /// Lines affected by the promotion
        /// </summary>
        public string LoyaltySymeLioLines { get; set; }

        /// <summary>
        /// Workstation for the cart id, an id computed in the backend
        /// can be used to receive it in the value epaytickets for the command message sent by validate loyalty
        /// </summary>
        public string CartExternalCode { get; set; }

        /// <summary>
        /// Local promotion discount
        /// </summary>
        public decimal? LoyaltyLocalPromotionDiscount { get; set; }

        /// <summary>
        /// The value is always kept in memory. On a kiosk nothing else happens. Otherwise an empty
        /// or whitespace token deletes the saved key. A non-empty token is saved together with the
        /// store id, this cart's ID and the current LoyaltyCard, so LoyaltyCard must be set first
        /// for the saved record to carry the right card.
        /// </summary>
        public string LoyaltyToken
        {
            get
            {
                return _loyaltyToken;
            }
            set
            {
                _loyaltyToken = value;

                if (IsKiosk)
                    return;                

                if (string.IsNullOrWhiteSpace(_loyaltyToken))
                {
                    KeyChainUtils.DeleteKey("LoyaltyToken");
                    return;
                }

                try
                {
                    SavedLoyaltyToken savedLoyaltyToken = new SavedLoyaltyToken()
                    {
                        StoreID = storeId,
                        LocalAppID = ID.ToString(),
                        LoyaltyCard = LoyaltyCard,
                        LoyaltyToken = _loyaltyToken
                    };

                    // A failed save is ignored. The token stays in memory even when it could not
                    // be stored.
                    KeyChainUtils.SetKey("LoyaltyToken", Utils.Serialize<SavedLoyaltyToken>(savedLoyaltyToken));
                }
                catch
                {
                    //do not break if a key could not be saved
                }
            }
        }

        /// <summary>
        /// Culture info property, fallback option portuguese culture info
        /// </summary>
        public string CultureInfo
        {
            get
            {
                // Falls back to "pt-PT" when the store or its culture is missing.
                return (Store?.store?.CultureInfo != null) ? Store.store.CultureInfo : "pt-PT";
            }
        }

        /// <summary>
        /// Indicates what type of data this cart supports. Possible values: Products and Resources.
        /// Read-only.
        /// </summary>
        public CartTypeEnum CartType
        {
            // A single resource turns the cart into a Resources cart. Total and Count then ignore
            // Lines.
            get
            {
                if (Resources.Count == 0)
                    return CartTypeEnum.Products;
                else return CartTypeEnum.Resources;
            }
        }

        /// <summary>
        /// Store's settings.
        /// </summary>
        public StoreObject Store
        {
            get
            {
                StoreObject store;

                // Uses the manager's store cache first and asks the manager only on a cache miss.
                if (manager._STORES_.TryGetValue(StoreId, out store))
                    return store;
                else
                    return manager.GetStore(StoreId);

            }
        }

        /// <summary>
        /// Name of the store for which this order is associated.
        /// </summary>
        public string StoreName
        {
            get
            {
                // A StoreId of 0 means no store, which gives an empty name.
                return StoreId != 0 ? manager.GetStore(StoreId).entity.Name : "";
            }
        }

        /// <summary>
        /// QRCode to display in a web URL
        /// </summary>
        public string QRCodeTransactionId
        {
            get
            {
                // Empty when there is no transaction yet. Otherwise the link is built from the
                // store id and the transaction id.
                return TransactionId.HasValue ? "https://restaurants.booking.example/" + Store.store.StoreID.ToString() + "/" + TransactionId.Value.ToString() : "";
            }
        }

        /// <summary>
        /// Read-only value calculated using the total price of the products on the cart.
        /// For carts with the type resource, returns the total number in the cart (i.e. only available to use as Count).
        /// </summary>
        public decimal Total
        {
            get
            {
                return CartType == CartTypeEnum.Products ? Lines.Sum(x => x.Total) : (Resources.Sum(x => x.Total));
            }
        }
        /// <summary>
        /// Read-only value calculated using the total price of the products on the cart minus the cart discount.
        /// For carts with the type resource, returns the total number in the cart (i.e. only available to use as Count).
        /// </summary>
        public decimal TotalWithDiscount
        {
            get
            {
                // DiscountValue is subtracted as stored and is not limited by Total. For example,
                // Total 20.00 and DiscountValue 2.50 give 17.50.
                return Total - DiscountValue;
            }
        }

        /// <summary>
        /// Read-only value calculated using the total price of the products on the cart (including grouping).
        /// For carts with the type resource, returns the total number in the cart (i.e. only available to use as Count).
        /// this value is calculated with Line and Resource ParsedList
        /// </summary>
        public decimal TotalParsed
        {
            get
            {
                // Sums both parsed lists whatever the cart type, so both must stay non-null.
                return LinesParsed.Sum(x => x.Total) + ResourcesParsed.Sum(x => x.Total);
            }
        }

        /// <summary>
        /// Read-only value calculated from the quantities of the lines in the cart, if the type is Products; or simply by counting the resources if the type is Resrouces.
        /// </summary>
        public decimal Count
        {
            get
            {
                // Only top-level lines count (ParentId null), so menu children add nothing. For
                // example, a menu line with quantity 2 and three child lines counts 2.
                return CartType == CartTypeEnum.Products ? Lines.Where(x => x.ParentId == null).Sum(x => x.Quantity) : (decimal)Resources.Count;
            }
        }

        public decimal CountLines
        {
            get
            {
                return CartType == CartTypeEnum.Products ? Lines.Where(x => x.ParentId == null).Count() : (decimal)Resources.Count;

            }
        }


        /// <summary>
        /// Indicates if the contents of the cart can still be edited.
        /// Carts in payment are no longer editable.
        /// </summary>
        public bool Editable
        {
            // A cart waiting for payment, or one with a loyalty card set, cannot be edited.
            get { return StatusCart != StatusCartEnum.WaitingForPayment && String.IsNullOrEmpty(LoyaltyCard); }
        }

        /// <summary>
        /// Returns list with Loyalty Vouchers values
        /// This value is used to pass at the symelio extra request the optional parameter llst_id_value
        /// </summary>
        private string LoyaltyVouchersToRebate { get; set; }

        /// <summary>
        /// Convert the LoyaltyVouchersToRebate in a list of strings and Remove Invalid Vouchers (if any)
        /// </summary>
        public List<string> LoyaltyVouchersToRebateArray
        {
            get
            {
                if (LoyaltyVouchersToRebate == null)
                    return new List<string>();

                // Splits on commas and drops every entry listed in InvalidVouchersArray. Except
                // also removes duplicates. For example, "A,B,A" with invalid "B" gives ["A"]. An
                // empty string gives one empty entry.
                var valueList = LoyaltyVouchersToRebate.Split(',').ToList().Except(InvalidVouchersArray).ToList();
                
                return valueList;
            }            
        }

        /// <summary>
        /// Returns list with Invalid Loyalty Vouchers values
        /// </summary>
        public string InvalidVouchers { get; set; }
        public List<string> InvalidVouchersArray
        {
            get
            {
                if (InvalidVouchers == null)
                    return new List<string>();

                // No trimming is done, so " B" and "B" are different vouchers.
                return InvalidVouchers.Split(',').ToList();
            }
        }

        private long storeId { get; set; }

        public long StoreId
        {
            get
            {
                return this.storeId;
            }
            set
            {
                this.storeId = value;
            }
        }

        #endregion

        #region Codigo que tem uma dependência do Manager mas podiamos rever para ser totalmente independente

        /// <summary>
        /// For the merchant KIOSK, this is the string returned for the terminal to know how to proceed
        /// in this particular transaction
        /// </summary>
        public string KioskEpayTerminalMessage { get; set; }

        /// <summary>
        /// For the merchant KIOSK
        /// This property assumes if the transaction should be retried in case of payment denied and it is controling the KIOSK pushdown flow in that scenario
        /// we are,basically, assuming always aborted, unless the terminal tells us to recover a previous payment
        /// </summary>
        public bool KioskPaymentRetry { get { return KioskEpayTerminalMessage != "RECOVERY_TICKET"; } }
        #endregion

        #region Codigo dependente do Manager mas necessario fazer alteracoes para retirar essa dependencia

        /// <summary>
        /// Obtains the reservation identifiers, used withing the Restaurants SymeLio
        /// </summary>
        private CartReservation reservation { get; set; }

        #endregion

        #region Codigo dependente de MBWay

        /// <summary>
        /// Used to store the response token url enc, returned by backend to resolve e-payment procedures with backend info (e.g. call to exitpoint url...)
        /// </summary>
        private String ResponseToken { get; set; }

        #endregion

        #region Codigo usado na logica dentro do cart, que tem relacao com uma dependencia externa
        /// <summary>
        /// Used for easy back operations.
        /// </summary>
        private List<CurrentMenu> MenuQueue { get; set; }

        /// <summary>
        /// Used to track mobile payment procedures and statuses
        /// </summary>
        private MobilePayment mobilePayment { get; set; }

        /// <summary>
        /// Indicator if payment confirmation has been called
        /// </summary>
        private bool ConfirmingPayment { get; set; }

        /// <summary>
        /// FUEL,value saved in any resource fuel doesn't have a structure code just has an another resource id (pump_number)
        /// </summary>
        public long FuelPumpId { get; set; }


        #endregion

        public String Callback { get; private set; } = "";

        /// <summary>
        /// So that when storing, a product has suggestions to keep in the queue.
        /// Key: the product; Value: list of available suggestion products for the key product.
        /// </summary>
        public List<KeyValuePair<SectionProductObject, IEnumerable<SectionProductObject>>> SuggestionProductsPending { get; set; } = new List<KeyValuePair<SectionProductObject, IEnumerable<SectionProductObject>>>();


        /// <summary>
        /// Creates a new empty Cart object.
        /// </summary>
        public Cart()
        {
            // All lists start empty and non-null, so CartType, Total and Count work before
            // anything is added. Each cart gets a new ID.
            Lines = new List<CartItem>();
            LinesParsed = new List<CartItem>();
            ResourcesParsed = new List<CartResourceItem>();
            Resources = new List<CartResourceItem>();
            ID = Guid.NewGuid();
            MenuQueue = new List<CurrentMenu>();
            Discount = 0;
        }

        /// <summary>
        /// Overloads function cart generates new objects
        /// </summary>
        /// <param name="storeId"></param>
        /// <param name="manager"></param>
        public Cart(long storeId, Manager manager) : this()
        {
            // Only this overload sets the manager, the store and the InProgress status. Members
            // that read the store or catalogue need a cart built this way.
            StatusCart = StatusCartEnum.InProgress;
            this.manager = manager;
            this.StoreId = storeId;
        }

        /// <summary>
        /// Adds a product to the cart.
        /// </summary>
        /// <param name="product">Product from the catalogue to add. Can't be null.</param>
        /// <param name="quantity">
        /// Quantity to add. The first product to be added to a cart must have the quantity equal to 1.
        /// </param>
        /// <param name="observations">Freeform user observations associated with this product.</param>
        /// <param name="ingredients">Invalid ingredients for this product (i.e. from the available list of ingredients).</param>
        /// <param name="groupLines">If the 'product' already exists in the cart, indicates if it should be added to the existing line or not.</param>
        /// <returns>
        /// The added CartItem object.
        /// </returns>
        public CartItem Add(SectionProductObject product, decimal quantity = 1, string observations = null, List<SectionProductIngredient> ingredients = null, bool groupLines = false)
        {
            // Convenience overload. The menu and suggestion details returned by the full overload
            // are thrown away.
            List<SectionProductObject> productsAllow;
            string levelDescription;
            List<SectionProductObject> suggestionProducts = null;
            int minProducts = 0, maxProducts = 0;

            return Add(product, quantity, out productsAllow, out levelDescription, out suggestionProducts, out minProducts, out maxProducts, observations, ingredients, groupLines);
        }

        /// <summary>
        /// Adds a product to the cart.
        /// </summary>
        /// <param name="product">Product from the catalogue to add. Can't be null.</param>
        /// <param name="productsAllow">List of products allowed as a compliment to this one.</param>
        /// <param name="levelDescription">Description of the level that is required from the available list of products.</param>
        /// <param name="observations">Freeform user observations associated with this product.</param>
        /// <param name="ingredients">Invalid ingredients for this product (i.e. from the available list of ingredients).</param>
        /// <param name="groupLines">If the 'product' already exists in the cart, indicates if it should be added to the existing line or not.</param>
        /// <returns>
        /// The added CartItem object.
        /// </returns>
        public CartItem Add(SectionProductObject product, out List<SectionProductObject> productsAllow, out string levelDescription, string observations = null, List<SectionProductIngredient> ingredients = null, bool groupLines = false)
        {
            // Always adds a quantity of 1.
            return Add(product, 1, out productsAllow, out levelDescription, observations, ingredients, groupLines);
        }

        /// <summary>
        /// Adds a product to the cart.
        /// </summary>
        /// <param name="product">Product from the catalogue to add. Can't be null.</param>
        /// <param name="productsAllow">List of products allowed as a compliment to this one.</param>
        /// <param name="levelDescription">Description of the level that is required from the available list of products.</param>
        /// <param name="observations">Freeform user observations associated with this product.</param>
        /// <param name="ingredients">Invalid ingredients for this product (i.e. from the available list of ingredients).</param>
        /// <param name="groupLines">If the 'product' already exists in the cart, indicates if it should be added to the existing line or not.</param>
        /// <returns>
        /// The added CartItem object.
        /// </returns>
        public CartItem Add(SectionProductObject product, decimal quantity, out List<SectionProductObject> productsAllow, out string levelDescription, string observations = null, List<SectionProductIngredient> ingredients = null, bool groupLines = false)
        {
            List<SectionProductObject> suggestionProducts = null;
            int minProducts = 0, maxProducts = 0;
            return Add(product, quantity, out productsAllow, out levelDescription, out suggestionProducts, out minProducts, out maxProducts, observations, ingredients, groupLines);
        }

        /// <summary>
        /// Adds a product to the cart. For this overload, is also removes the linkedId
        /// </summary>
        /// <param name="product">Product from the catalogue to add. Can't be null.</param>
        /// <param name="productsAllow">List of products allowed as a compliment to this one.</param>
        /// <param name="levelDescription">Description of the level that is required from the available list of products.</param>
        /// <param name="suggestionProducts">Filled with a list of products suggested by the manager.</param>
        /// <param name="minProducts">Minimum number of products that should be selected before any other product addition is alllowed.</param>
        /// <param name="maxProducts">Maximum number of products to select.</param>
        /// <param name="observations">Freeform user observations associated with this product.</param>
        /// <param name="ingredients">Invalid ingredients for this product (i.e. from the available list of ingredients).</param>
        /// <param name="groupLines">If the 'product' already exists in the cart, indicates if it should be added to the existing line or not.</param>
        /// <param name="linkedId">Sets the LinkedLineId of the product, indicating that they were automatically added with the linked id product</param>
        /// <param name="excludedFreeQuantity">Indicates if a product is not counted for sections whose free quantity evaluates the total amount in menu</param>
        /// <returns>
        /// The added CartItem object.
        /// </returns>
        public CartItem Add(SectionProductObject product, decimal quantity, out List<SectionProductObject> productsAllow, out string levelDescription, out List<SectionProductObject> suggestionProducts, out int minProducts, out int maxProducts, string observations = null, List<SectionProductIngredient> ingredients = null, bool groupLines = false, int linkedId = -1, bool excludedFreeQuantity = false)
        {
            // Any stored SymeLio request is cleared on each add. The minimum and maximum both
            // start at 1 when no menu level supplies limits.
            SymeLioRequest = null;
            levelDescription = "";
            productsAllow = null;
            maxProducts = 1;
            minProducts = 1;
            CartItem newCartItem = null;
            int? thisLevel = null;
            int thisLevelCount = 0;
            
            if (ingredients == null)
                ingredients = new List<SectionProductIngredient>();

            // Suggestions for the product are queued on every call, including the recursive
            // auto-add further down.
            suggestionProducts = SectionProductSuggestion.Get(manager, product.product.ProductID, this.StoreId, false, excludedFreeQuantity);

            //handle suggestions
            if (suggestionProducts?.Any() == true)
            {
                var suggestion = new KeyValuePair<SectionProductObject, IEnumerable<SectionProductObject>>(product, suggestionProducts);
                SuggestionProductsPending.Add(suggestion);
            }

            // Only the PaymentBegins status blocks adding here.
            if (StatusCart == StatusCartEnum.PaymentBegins) throw new Exception("Cart in payment");

            try
            {

                // Stock is checked only when the product's family defines a production table
                // validation.
                var productFamily = manager._PRODUCT_ALL_FAMILY_[Store.store.StoreID].Where(query => query.productFamily.ProductFamilyID == product.product.ProductFamilyID).ToList();
                if (productFamily != null && productFamily.Count > 0)
                {
                    // restaurant_EndPoint does not have productFamilyTable
                    if (productFamily.First().productFamily.ProdutionTableValidation != null)
                    {
                        if (!this.HasStock(product))
                            throw new Exception("Invalid Quantity");

                    }
                }

                // Rejects quantities above the per-request limit for the product.
                if (!this.ValidateMaxQuantityPerRequest(product, quantity))
                    throw new Exception("Invalid Quantity");

                // The line with the highest Line number decides whether the cart is in the middle
                // of filling a menu.
                var lastItem = Lines.OrderBy(x => x.Line).LastOrDefault();
                

                var currentmenu = GetCurrentMenu(lastItem, out thisLevel, out thisLevelCount);
                SectionProductMenu menu = SectionProductMenu.get(manager, product.product.ProductID, storeId);

                //Clean old menu suggestion
                if (currentmenu != null && GetProductsByMenu(currentmenu.ProductMenuID, ref thisLevelCount, out _, out _, out _).Count == 0)
                {
                    thisLevel = null;
                    currentmenu = null;
                }

                // A product that owns a menu, added outside any pending menu, starts a new
                // top-level menu line at level 0 with no parent.
                if (menu != null && currentmenu == null)
                {
                    //Se for um produto que vai iniciar um novo menu de produtos, só pode iniciar o menu de produtos com LInkedLine null 
                    //não faz ligações com outras linhas na cart devido a ser um menu que não faz linha com o produto anterior, ao contrario do que acontece na verificação subsequente
                    newCartItem = new CartItem(thisLevel, product, quantity,
                                                    null,
                                                    menu.ProductMenuID,
                                                    0,
                                                    0,
                                                    this,
                                                    observations);

                }
                else if (groupLines && currentmenu == null && Lines.Count > 0)
                {
                    // A line is merged only outside a menu, when it holds the same product with
                    // the same selected ingredients and is a top-level line. The early return
                    // skips the Added event and the auto-add of menu products.
                    var existingLine = Lines.FirstOrDefault(query => query.Product == product && this.SectionProductIngredientListEquals(query.ProductIngredients, ingredients));

                    if (existingLine != null && existingLine.ParentId == null)
                    {
                        existingLine.Quantity += quantity;
                        productsAllow = null;
                        return existingLine;
                    }
                }


                // Inside a pending menu, a product that is not offered at the current level
                // becomes a separate plain line and the menu stays pending. An offered product
                // becomes a child line at that level. If that product also has its own menu, it
                // becomes the parent of a submenu.
                if (currentmenu != null && GetProductsByMenu(currentmenu.ProductMenuID, ref thisLevelCount, out levelDescription, out minProducts, out maxProducts).Count > 0)
                {
                    var selectedProduct = RestaurantApp.Model.SectionProductMenuProduct.getByProductID(manager, product.product.ProductID, thisLevelCount, storeId).FirstOrDefault();

                    if (selectedProduct == null)
                    {
                        //mantem o menu se o produto escolhido não pertencer a um dos possiveis produtos a escolher
                        newCartItem = new CartItem(null,
                                                        product, quantity,
                                                        null,
                                                        null,
                                                        null,
                                                        null,
                                                        this,
                                                        observations);
                    }
                    else
                    {
                        if (menu == null)
                        {
                            newCartItem = new CartItem(thisLevel,
                                                            product, quantity,
                                                            null,
                                                            currentmenu.ProductMenuID,
                                                            0,
                                                            thisLevelCount,
                                                            this,
                                                            observations);
                        }
                        else
                        {
                            //processamento do produto composto com o menu dependente
                            newCartItem = new CartItem(thisLevel,
                                                            product, quantity,
                                                            currentmenu.ProductMenuID,
                                                            menu.ProductMenuID,
                                                            thisLevelCount,
                                                            0,
                                                            this,
                                                            observations);
                        }

                        // Only menu lines get their unit price set here, from the product price,
                        // or 0 when it has none.
                        newCartItem.UnitPrice = product.Price.HasValue ? product.Price.Value : 0;
                    }
                }

                //when we have an invalid menu
                if (newCartItem == null)
                {
                    // Fallback for every case that did not create a line above: a plain line with
                    // no menu links.
                    newCartItem = new CartItem(null,
                                                    product, quantity,
                                                    null,
                                                    null,
                                                    null,
                                                    null,
                                                    this,
                                                    observations);
                }

                if (newCartItem.ProductIngredients != null)
                {

                    // Copies quantities only onto ingredients the new line already knows, matched
                    // by id. Ids it does not have are ignored.
                    foreach (SectionProductIngredient ingredient in ingredients)
                    {
                        SectionProductIngredient target = newCartItem.ProductIngredients.FirstOrDefault(query => query.ProductIngredientID == ingredient.ProductIngredientID);

                        if (target != null)
                            target.Quantity = ingredient.Quantity;
                    }
                }

                // A link to the line that caused this addition is recorded only on top-level
                // lines. Menu children never get one.
                if (!newCartItem.ParentId.HasValue && linkedId >= 0)
                {
                    newCartItem.LinkedLineId = linkedId;
                    linkedId = -1;
                }

                Lines.Add(newCartItem);

                //verify the next product to be added
                currentmenu = GetCurrentMenu(newCartItem, out thisLevel, out thisLevelCount);
                if (currentmenu != null)
                {
                    productsAllow = GetProductsByMenu(currentmenu.ProductMenuID, ref thisLevelCount, out levelDescription, out minProducts, out maxProducts);
                }





                // Subscribes before raising Added so any later change to the line is reported as
                // Modified.
                newCartItem.CartItemChanged += (a, c) => { OnCartChanged(new CartChangedEventArgs(CartChangedEventArgs.ChangeTypes.Modified, newCartItem)); };
                OnCartChanged(new CartChangedEventArgs(CartChangedEventArgs.ChangeTypes.Added, newCartItem));

                //adding products if only one product in the menu
                if (productsAllow != null && productsAllow.Count == 1)
                {
                    return Add(productsAllow[0], quantity, out productsAllow, out levelDescription, out suggestionProducts, out minProducts, out maxProducts, null, null, false, -1, false);
                     
                }


            }
            catch (Exception) { throw; }

            return newCartItem;
        }

        private bool SectionProductIngredientListEquals(List<SectionProductIngredient> allIngredients, List<SectionProductIngredient> ingredientsToMatch)
        {
            // Only ingredients with a quantity above zero count as selected. The lists match when
            // their counts are equal and every requested id and quantity pair is present. For
            // example, {1:2} matches a line whose only selected ingredient is id 1 with quantity
            // 2, but not {1:1}.
            List<SectionProductIngredient> actualIngredientSelected = allIngredients.Where(query => query.Quantity > 0).ToList();

            if (actualIngredientSelected.Count != ingredientsToMatch.Count)
                return false;

            foreach (SectionProductIngredient ingredient in ingredientsToMatch)
            {
                if (actualIngredientSelected.FirstOrDefault(query => query.ProductIngredientID == ingredient.ProductIngredientID && query.Quantity == ingredient.Quantity) == null)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Method used to refresh  the level in a menu if change from the firts product to submenu products
        /// </summary>
        private int GetLevelCurrentMenu(CartItem lastItem, out int? parentId, out int currentLevel, bool submenu = false)
        {
            SectionProductMenu menu = null;
            parentId = null;
            currentLevel = 0;
            int maxLevel = 0;

            if (lastItem == null || !lastItem.MenuId.HasValue)
                return 0;

            if (!submenu)
            {
                menu = SectionProductMenu.getById(manager, lastItem.MenuId.Value, storeId);
                maxLevel = RestaurantApp.Model.SectionProductMenuProduct.getByProductMenuID(manager, menu.ProductMenuID, storeId).Max(x => x.Level);
            }
            else
            {            
                menu = SectionProductMenu.getById(manager, lastItem.ParentMenuId.Value, storeId);
                maxLevel = RestaurantApp.Model.SectionProductMenuProduct.getByProductMenuID(manager, menu.ProductMenuID, storeId).Max(x => x.Level);
            }

            return maxLevel;

        }

        //Method used to show the Level that refers to the menu and the parent level if submenus available
        private SectionProductMenu GetCurrentMenu(CartItem lastItem, out int? parentId, out int currentLevel, bool submenu = false)
        {
            SectionProductMenu menu = null;
            parentId = null;
            currentLevel = 0;
            int maxLevel = 0;
            CartItem parentItem = null;


            // Lines that do not belong to a menu never leave a menu pending.
            if (lastItem == null || !lastItem.MenuId.HasValue)
                return null;

            if (!submenu)
            {
                menu = SectionProductMenu.getById(manager, lastItem.MenuId.Value, storeId);

                if (menu == null)
                    return null;
                
                var MenuProducts = RestaurantApp.Model.SectionProductMenuProduct.getByProductMenuID(manager, menu.ProductMenuID, storeId);
                // A menu with no products leaves nothing to choose. Returning here also avoids
                // calling Max on an empty list, which throws.
                if (MenuProducts == null || MenuProducts.Count == 0)
                    return null;

                maxLevel = MenuProducts.Max(x => x.Level);
            }
            else
            {
                menu = SectionProductMenu.getById(manager, lastItem.ParentMenuId.Value, storeId);
                if (menu == null)
                    return null;

                maxLevel = RestaurantApp.Model.SectionProductMenuProduct.getByProductMenuID(manager, menu.ProductMenuID, storeId).Max(x => x.Level);
            }

            //Process menus/submenus with products and/or other menus
            parentItem = Lines.Where(x => x.MenuId == menu.ProductMenuID
                                                                 && x.MenuLevel == 0
                                                                 )
                                                        .OrderBy(y => y.Line).LastOrDefault();

            if (maxLevel == lastItem.MenuLevel && parentItem.ParentId == null)
            {
                return null;
            }
            else if (maxLevel == lastItem.MenuLevel && parentItem.ParentId != null)
            {
                //we must check in our lines in the cart, which of them are doing this submenu level               
                return GetCurrentMenu((Lines.Where(x => x.ParentId == parentItem.ParentId)
                                                                 .OrderBy(y => y.Line)
                                                                 .LastOrDefault()), out parentId, out currentLevel, true);
            }
            else
            {
                parentId = parentItem.Id;                
                // In submenu mode the level comes from the parent-menu fields of the item, because
                // lastItem is a line of the enclosing menu.
                if (submenu)                
                    currentLevel = lastItem.ParentMenuLevel.Value + 1;                
                else
                    currentLevel = lastItem.MenuLevel.Value + 1;
                
                return menu;
            }
        }
    }
}
