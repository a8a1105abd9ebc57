/*
 * Builds the JSON order payload for a cart and handles payment confirmation and loyalty state
 * around it. GetJson concatenates the header fields, the optional loyalty, invoice and delivery
 * fields, and then a Products array (with nested Ingredients) and a Resources array, trimming
 * trailing commas as it goes. Loyalty operations call a LocalLoyalty handler when one is attached
 * and otherwise call the manager; SetLoyaltyCard resets loyalty before sending GetJson output with
 * the card lookup. Payment calls post to REST endpoints through manager.http and report failure as
 * false or NOTOK instead of throwing. Clean, ResetLoyalty and CleanLoyalty clear state and first
 * call AbortLoyalty when loyalty is active and payment has not succeeded.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestaurantApp.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace RestaurantApp
{
    public partial class Cart : RestaurantApp.Model.GenericObject
    {
        #region Cart Builder
        /// <summary>
        /// Converts the value to text, using an empty string for null, and returns it as a quoted,
        /// escaped JSON string literal. For example, the text AB becomes "AB" with the quotes
        /// included, and an embedded quote is backslash-escaped, so free text cannot break the
        /// surrounding hand-built JSON.
        /// </summary>
        private static string JsonString(object value)
        {
            return JsonConvert.ToString(value?.ToString() ?? "");
        }

        /// <summary>
        /// Builds the JSON by plain string concatenation. Every emitted field ends with a comma,
        /// and the last trailing comma is removed before the closing brace. The payment flag
        /// controls PaymentCode and Token. A null orderTime is replaced with a default. Decimal
        /// amounts use the "0.00" format with commas replaced by dots, so a culture that writes
        /// 2,50 still produces 2.50.
        /// </summary>
        private string GetJson(bool payment, DateTime? orderTime, string token, long? clientID, bool IsClientUser, int? workstation)
        {
            string json = "";

            // With no order time given, the Date field is set 15 minutes ahead; an order built at
            // 12:00 is sent as 12:15, with the local UTC offset.
            if (orderTime == null)
                orderTime = DateTime.Now.AddMinutes(15);

            // Seed for the synthetic ingredient IDs. It is pre-incremented and never reset between
            // lines, so with line Id 3 the first ingredient gets 3 + 10001 = 10004, and the next
            // ingredient, on line Id 4, gets 4 + 10002 = 10006.
            int count = 10000;

            json += @"{";
            json += @"""StoreId"":" + StoreId + @",";
            // The zzz specifier appends the local offset such as +01:00, so the server receives an
            // unambiguous point in time.
            json += @"""Date"": """ + orderTime.Value.ToString("yyyy-MM-ddTHH:mm:sszzz") + @""",";
            json += @"""DeliveryType"":" + (int)DeliveryType + @",";
            // The boolean is written inside quotes, so the server receives the string "True" or
            // "False" and not a JSON boolean.
            json += @"""IsClientUser"":""" + IsClientUser + @""",";
            json += @"""LocalAppId"":""" + ID + @""",";
            if (TransactionId != null)
                json += @"""TransactionId"":" + TransactionId + @",";

            if (LoyaltyCard != null)
                json += @"""LoyaltyCard"":" + JsonString(LoyaltyCard) + @",";
            if (LoyaltyToken != null)
                json += @"""LoyaltyToken"":" + JsonString(LoyaltyToken) + @",";
            if (LoyaltyPromotionCode != null)
                json += @"""LoyaltyPromotionCode"":" + JsonString(LoyaltyPromotionCode) + @",";
            if (LoyaltyValueToRebate != null)
                json += @"""LoyaltyValueToRebate"":" + ((decimal)LoyaltyValueToRebate).ToString("0.00").Replace(",", ".") + @",";
            if (LoyaltyVouchersToRebateArray != null && LoyaltyVouchersToRebateArray.Count > 0)
            {
                // The voucher list is joined into one comma-separated JSON string and not sent as
                // an array; entries A and B are sent as "A,B".
                json += @"""LoyaltyVouchersToRebate"":" + JsonString(string.Join(",", LoyaltyVouchersToRebateArray)) + @",";
            }
            if (LoyaltyPrizesToRebate != null && LoyaltyPrizesToRebate.Count > 0)
            {
                json += @"""LoyaltyPrizesToRebate"":" + JsonString(string.Join(",", LoyaltyPrizesToRebate)) + @",";
            }
            if (LoyaltyExtraInfo != null)
                json += @"""LoyaltyExtraInfo"":" + JsonString(LoyaltyExtraInfo) + @",";
            if (DiscountLoyalty > (decimal)0.0)
                json += @"""DiscountLoyalty"":" + DiscountLoyalty.ToString("0.00").Replace(",", ".") + @",";
            if (LoyaltySistemGateway > 0)
                json += @"""LoyaltyGateWay"":" + LoyaltySistemGateway + @",";
            if (LoyaltyPromoFixedCode > 0)
                json += @"""LoyaltyPromoFixedCode"":" + LoyaltyPromoFixedCode + @",";
            if (workstation != null)
                json += @"""Workstation"":" + workstation + @",";

            if (manager.DeviceUID != null)
                json += @"""DeviceUID"":" + JsonString(manager.DeviceUID) + @",";
            if (clientID != null)
                json += @"""ClientID"":" + clientID + @",";

            // For DeliverHere orders, a QR code is sent both as the accumulator token and as the
            // external code.
            if (DeliveryType == DeliveryTypeEnum.DeliverHere && !string.IsNullOrWhiteSpace(manager.QRCode))
            {
                json += @"""AccumulatorToken"":" + JsonString(manager.QRCode) + @",";
                json += @"""ExternalCode"":" + JsonString(manager.QRCode) + @",";
            }

            // When the QR branch above has already run, this adds a second ExternalCode key after
            // the first one.
            if (!string.IsNullOrEmpty(CartExternalCode))
            {
                json += @"""ExternalCode"": " + JsonString(CartExternalCode) + @",";
            }

            if (PhoneNumberForNotification != null)
                json += @"""PhoneNumberForNotification"":" + JsonString(PhoneNumberForNotification) + @",";

            if (SymeLioRequest != null)
                json += @"""SymeLioRequest"":" + JsonString(SymeLioRequest) + @",";

            if (SymelioAccumulator != null)
                json += @"""SymelioAccumulator"":" + JsonString(SymelioAccumulator) + @",";

            // KioskRegister is always written, as a real JSON boolean, unlike IsClientUser.
            if (IsKiosk)
                json += @"""KioskRegister"":true,";
            else
                json += @"""KioskRegister"":false,";

            // Payment fields are written only for payment requests. Without a pay method the code
            // is 0, and Token is added only when the caller passes one.
            if (payment)
            {
                if (PayMethod != null)
                    json += @"""PaymentCode"":" + PayMethod.MethodTypeId + @",";
                else
                    json += @"""PaymentCode"":0,";

                if (token != null)
                    json += @"""Token"":" + JsonString(token) + @",";
            }
            if (ClientTaxNumber != null)
                json += @"""InvoiceTaxNumber"":" + JsonString(ClientTaxNumber) + @",";
            if (clientName != null)
                json += @"""InvoiceName"":" + JsonString(clientName) + @",";
            if (clientAddress != null)
                json += @"""InvoiceAddress"":" + JsonString(clientAddress) + @",";
            // Delivery details are sent only for Delivery orders. Each sub-field is added
            // independently, so a partially filled delivery sends whatever subset is set.
            if (DeliveryType == DeliveryTypeEnum.Delivery)
            {
                if (delivery?.Address?.AddressID != null)
                {
                    json += @"""DeliveryAddressId"":" + delivery.Address.AddressID + ",";
                }

                if(delivery?.DeliveryProviderID != null)
                {
                    json += @"""DeliveryProviderID"":" + (delivery?.DeliveryProviderID) + @",";
                }

                if(delivery?.Date!=null)
                {
                    json +=  @"""DeliveryDate"":""" + (delivery.Date.Value.ToString("yyyy-MM-ddTHH:mm:sszzz"))+ @""",";
                }    

                if(delivery?.DeliverySlotTypeId != null)
                {
                    json +=  @"""DeliverySlotTypeId"":" +(delivery.DeliverySlotTypeId) + @",";

                }
            }
            if (ClientExtraInfo != null)
                json += @"""InvoiceExtraInfo"":" + JsonString(ClientExtraInfo) + @",";
            if (ProcessID != null)
                json += @"""ProcessID"":" + ProcessID + @",";
            if (!string.IsNullOrEmpty(ClientNameAlias))
                json += @"""ClientNameAlias"":" + JsonString(ClientNameAlias) + @",";
            if (CTTOnline != null)
                json += @"""CTTOnline"":" + JsonString(CTTOnline) + @",";
            // A null language makes the lifted comparison false, so Language is omitted when there
            // is no current language as well as when its ID is 0.
            if (manager?.CurrentLanguage?.LanguageID > 0)
                json += string.Format(@"""Language"":{0},", manager?.CurrentLanguage?.LanguageID);
            // Holds the ingredient objects for the current line only. It is cleared after each
            // line that produced any, so ingredients never leak into the next product.
            string json2 = "";
            if (Lines != null && Lines.Count > 0)
            {
                // The cart's creation date is the earliest line date. A year before 2000 is
                // treated as unset, for example a default DateTime in year 1, and is replaced with
                // the current time.
                DateTime d = Lines.Min(x => x.CreationDate);
                if (d.Year < 2000)
                    d = DateTime.Now;
                json += @"""CreationDate"": """ + d.ToString("yyyy-MM-ddTHH:mm:sszzz") + @""",";

                json += @"""Products"":[";

                foreach (CartItem line in Lines)
                {
                    // Opens one product object. Its fields end at Quantity, which is written
                    // without a trailing comma, so an Ingredients array has to add its own leading
                    // comma.
                    json += @"{""ProductId"":" + line.Product.product.ProductID + @",";
                    json += string.Format(@"""ID"":{0},", line.Id);
                    if (line.PVPvalue != null)
                        json += @"""PVPvalue"":" + ((decimal)line.PVPvalue).ToString("0.00").Replace(",", ".") + @",";
                    // The per-line Value is omitted when the store uses SymeLio integration.
                    if (Store.store.SymeLioIntegration == false)
                        json += @"""Value"":" + line.Total.ToString("0.00").Replace(",", ".") + @",";
                    if (line.ParentId != null)
                        json += string.Format(@"""ParentID"":{0},", line.ParentId);
                    if (!string.IsNullOrEmpty(line.Observations))
                        json += @"""Observations"":" + JsonString(line.Observations) + @",";
                    if (line.LineLoyaltyDiscountValue != null)
                        json += @"""DiscountLoyalty"":" + ((decimal)(line.LineLoyaltyDiscountValue ?? (decimal)0.0)).ToString("0.00").Replace(",", ".") + @",";
                    // Quantity uses the "0" format, so it carries no decimal part.
                    json += @"""Quantity"":" + line.Quantity.ToString("0");
                    if (line.ProductIngredients != null && line.ProductIngredients.Count > 0)
                    {
                        // Ingredients are emitted in IngredientType order. Only positive
                        // quantities are sent; zero or negative quantities are skipped entirely.
                        foreach (SectionProductIngredient x in line.ProductIngredients.OrderBy(o => o.IngredientType))
                        {
                            if (x.quantity > 0)
                            {
                                json2 += @"{""ProductId"":" + x.ProductIngredientID + @",";
                                json2 += @"""ID"":" + (line.Id + (++count)) + @",";
                                json2 += @"""Quantity"":" + x.quantity + @"},";
                            }
                        }
                    }
                    // Either appends the Ingredients array, with its last comma trimmed, and
                    // closes the product, or closes the product directly. Both paths end with "},"
                    // for the final trim.
                    if (json2.Length > 0)
                    {
                        json += @",""Ingredients"":[";
                        json += json2.TrimEnd(',') + @"]},";
                        json2 = "";
                    }
                    else
                        json += @"},";
                }
            }
            // Starting Resources requires closing Products first. The comma after the last product
            // object is cut and "]," is added. With no lines, no Products array was ever opened.
            if (Resources != null && Resources.Count > 0)
            {
                if (Lines != null && Lines.Count > 0)
                    json = json.Substring(0, json.Length - 1) + @"],";
                json += @"""Resources"":[";
                foreach (CartResourceItem item in Resources)
                {
                    json += @"{""ResourceMatrixID"":" + item.ResourceMatrixID + @",";
                    json += @"""ResourcePeriodID"":" + item.ResourcePeriodID + @",";
                    json += @"""StartDate"": """ + item.StartingTime.ToString("yyyy-MM-dd") + @""",";
                    json += @"""EndDate"":""" + item.EndingTime.ToString("yyyy-MM-dd") + @""",";
                    json += @"""Discount"":" + item.Discount.ToString("0.00").Replace(",", ".") + @",";
                    // Extras are written as an array with the trailing comma removed. Without
                    // extras, the else branch removes the comma left after Discount so the object
                    // can close cleanly.
                    if (item.Extras != null && item.Extras.Count > 0)
                    {
                        json += @"""Extras"":[";
                        foreach (CartResourceExtra cre in item.Extras)
                        {
                            json += @"{""ResourceTypeId"":" + cre.Resource.ResourceTypeExtraID + @",";
                            json += @"""Quantity"":" + cre.Quantity + @"},";
                        }
                        if (json.EndsWith(","))
                            json = json.Substring(0, json.Length - 1);
                        json += @"]";
                    }
                    else
                        json = json.Substring(0, json.Length - 1); // removes ","
                    json += @"},";
                }
            }
            // Removes the final trailing comma, which belongs to the last header field, the last
            // product, or the last resource, depending on what was written.
            if (json.EndsWith(","))
                json = json.Substring(0, json.Length - 1);
            // Closes whichever array is still open: Resources when there are any, otherwise
            // Products. With neither, no array was opened and only the object brace is added.
            if ((Lines != null && Lines.Count > 0) || (Resources != null && Resources.Count > 0))
                json += @"]";
            json += @"}";
            return json;
        }
        #endregion
        #region Payments
        /// <summary>
        /// Blocks the calling thread, polling once per second for up to five seconds, until
        /// TransactionId is set, then returns false if it is still null. Clean sets TransactionId
        /// to 0 and not null, so after Clean this does not wait.
        /// </summary>
        public bool CancelPendingPayment()
        {
            var i = 0;
            while (TransactionId == null && i < 5)
            {
                Task.Delay(1000).Wait();
                i++;
            }
            if (TransactionId == null)
                return false;

            var idTransaction = (long)TransactionId;

            try
            {
                // The response body is ignored. Success means only that the post did not throw,
                // and any exception returns false.
                manager.http.postRestResponse("api/payment/cancel?transactionId=" + idTransaction +
                    "&transactionPaymentId=" + CurrentPaymentId, null);
            }
            catch (Exception e)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Marks the cart PaymentOK before the request is sent, so the status stays PaymentOK even
        /// when the request or parsing fails and false is returned.
        /// </summary>
        public bool ConfirmMBPayment(long processID)
        {
            try
            {
                StatusCart = StatusCartEnum.PaymentOK;
                string result = manager.http
                    .postRestResponse(
                    "api/transaction/payment/mbconfirmation?identifier=" + ResponseToken +
                "&transactionPaymentId=" + CurrentPaymentId + "&processID=" + processID, null);
                // A missing key returns null from the JObject indexer, so ToString throws and the
                // catch turns it into false; ShortTransactionId is updated only when all three
                // keys are present.
                JObject PaymentStatus = JObject.Parse(result.ToString());
                string Paid = PaymentStatus["Paid"].ToString();
                string LatestResultCode = PaymentStatus["LatestResultCode"].ToString();
                ShortTransactionId = PaymentStatus["ShortTransactionId"].ToString();

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Same flow as the MB confirmation, with PaymentOK set first. The phone number is added to
        /// the query only when present, and the TransactionId from the response replaces the
        /// cart's.
        /// </summary>
        public bool ConfirmKioskPayment(long processID)
        {
            try
            {
                StatusCart = StatusCartEnum.PaymentOK;
                string url = @"api/transaction/payment/KioskConfirmation?identifier=" + ResponseToken;
                url += $"&transactionPaymentId={CurrentPaymentId}&processID={processID}";
                if (!string.IsNullOrEmpty(PhoneNumberForNotification))
                    url += "&PhoneNumberForNotification=" + PhoneNumberForNotification;

                string result = manager.http.postRestResponse(url, null);

                PaymentStatusResponse response = Utils.Deserialize<PaymentStatusResponse>(result);

                TransactionId = response.TransactionId;

                return true;
            }
            catch
            {
                return false;
            }
        }

        #endregion
        /// <summary>
        /// Stores the chosen payment details without validating them; Date and OrderDateTime are
        /// kept as separate values.
        /// </summary>
        public void setPaymentInfo(DateTime date, PaymentMethodStore payMethod, string usertoken, DateTime orderDateTime)
        {
            this.Date = date;
            this.OrderDateTime = orderDateTime;
            this.PayMethod = payMethod;
            this.Usertoken = usertoken;
        }

        /// <summary>
        /// Clears rebate, discount and per-line loyalty selections but keeps the card, token and
        /// card information, so a card stays attached. Abort runs when a card or a token is present
        /// and payment has not succeeded.
        /// </summary>
        public void ResetLoyalty()
        {
            if (LoyaltyCard != null || LoyaltyToken != null)
            {
                if (StatusCart != StatusCartEnum.PaymentOK)
                    AbortLoyalty();
            }
            LoyaltyValueToRebate = null;
            LoyaltyVouchersToRebate = null;
            LoyaltyExtraInfo = null;
            LoyaltyPrint = "";
            InvalidVouchers = null;
            Discount = (decimal)0.0;
            DiscountInPercentage = (decimal)0.0;
            DiscountLoyalty = (decimal)0.0;
            DiscountValue = (decimal)0.0;
            LoyaltyPrizesToRebate = null;
            CleanLinesLoyaltyDiscount();
            LoyaltyPromoFixedCode = null;
            LoyaltySymeLioLines = null;
            LoyaltyLocalPromotionDiscount = null;
        }

        /// <summary>
        /// Clean the loyalty card
        /// </summary>
        public void CleanLoyalty()
        {
            // Unlike ResetLoyalty, this aborts only when both card and token are set. It also
            // drops the card itself, the notification phone and the promotion code.
            if (LoyaltyCard != null && StatusCart != StatusCartEnum.PaymentOK && LoyaltyToken != null)
                AbortLoyalty();
            LoyaltyCard = null;
            LoyaltyToken = null;
            LoyaltyValueToRebate = null;
            LoyaltyVouchersToRebate = null;
            LoyaltyExtraInfo = null;
            LoyaltyPrint = "";
            UseLoyaltyTaxNumber = false;
            InvalidVouchers = null;
            ClientLoyaltyCard = null;
            Discount = (decimal)0.0;
            DiscountInPercentage = (decimal)0.0;
            DiscountLoyalty = (decimal)0.0;
            DiscountValue = (decimal)0.0;
            PhoneNumberForNotification = null;
            LoyaltyCardInformation = null;
            LoyaltyPrizesToRebate = null;
            DiscountLoyaltyPaymethod = (decimal)0.0;
            LoyaltyPromotionCode = null;
            LoyaltyPromoFixedCode = null;
            LoyaltySymeLioLines = null;
            LoyaltyLocalPromotionDiscount = null;
        }

        /// <summary>
        /// Nulls the discount only on lines whose value is positive; the Any check also makes a
        /// null Lines list a no-op.
        /// </summary>
        private void CleanLinesLoyaltyDiscount()
        {
            if (Lines?.Any(q => q.LineLoyaltyDiscountValue > 0) == true)
            {
                foreach (CartItem item in Lines.Where(q => q.LineLoyaltyDiscountValue > 0))
                {
                    item.LineLoyaltyDiscountValue = null;
                }
            }
        }
        /// <summary>
        /// Resets the cart to an empty in-progress state. It aborts active loyalty first, while the
        /// card and token are still set, then assigns a new ID so the next payload carries a
        /// different LocalAppId. The change event is raised last, so subscribers see the cleared
        /// state.
        /// </summary>
        public void Clean()
        {
            if (LoyaltyCard != null && StatusCart != StatusCartEnum.PaymentOK && LoyaltyToken != null)
                AbortLoyalty();
            this.Callback = "";
            this.ID = Guid.NewGuid();
            this.delivery = null;
            this.reservation = null;
            this.DeliveryType = DeliveryTypeEnum.Undefined;
            this.storeId = 0;
            this.Lines = new List<CartItem>();
            this.LinesParsed = new List<CartItem>();
            this.ResourcesParsed = new List<CartResourceItem>();
            this.MenuQueue = new List<CurrentMenu>();
            this.Resources = new List<CartResourceItem>();
            this.ClientTaxNumber = null;
            this.clientName = null;
            this.clientAddress = null;
            this.ClientExtraInfo = null;
            this.PayMethod = null;
            this.StatusCart = StatusCartEnum.InProgress;
            this.RequestNumber = null;
            this.mobilePayment = null;
            // TransactionId becomes 0 and not null, so GetJson still writes "TransactionId":0
            // after a clean.
            this.TransactionId = 0;
            this.ShortTransactionId = null;
            this.ResponseToken = null;
            this.LineCount = 0;
            this.ItemsID = 0;
            this.LoyaltyCard = null;
            this.LoyaltyToken = null;
            this.LoyaltyValueToRebate = null;
            this.LoyaltyVouchersToRebate = null;
            this.LoyaltyExtraInfo = null;
            this.LoyaltyPrint = "";
            this.UseLoyaltyTaxNumber = false;
            this.InvalidVouchers = null;
            this.ClientLoyaltyCard = null;
            this.Discount = (decimal).0;
            this.DiscountInPercentage = (decimal).0;
            this.DiscountLoyalty = (decimal).0;
            this.DiscountValue = (decimal).0;
            this.DiscountLoyaltyPaymethod = (decimal).0;
            this.PhoneNumberForNotification = null;
            this.LoyaltyCardInformation = null;
            this.OrderDateTime = null;
            this.ClientID = null;
            // After a clean the cart counts as a client user by default.
            this.IsClientUser = true;
            this.Workstation = null;
            this.LoyaltyPrizesToRebate = null;
            this.SymeLioRequest = null;
            this.SymelioAccumulator = null;
            this.ProcessID = null;
            this.ClientNameAlias = null;
            this.delivery = null;
            this.CTTOnline = null;
            this.PackagingTax = false;
            this.PaymentAttempts = 0;
            this.CartExternalCode = null;
            this.LoyaltyPromotionCode = null;
            this.LoyaltyPromoFixedCode = null;
            this.LoyaltySymeLioLines = null;
            this.LoyaltyLocalPromotionDiscount = null;

            this.KioskEpayTerminalMessage = null;

            OnCartChanged(new CartChangedEventArgs(CartChangedEventArgs.ChangeTypes.Clean));
        }


        /// <summary>
        /// Picks the cards whose BankEntity equals the method's ExternalAPIKey and that have no
        /// description, and returns their CustomerIds joined by commas. It returns null for no pay
        /// method, no matching cards, or any exception.
        /// </summary>
        public string GetCreditCardTokens(PaymentMethodStore payMethod = null)
        {
            try
            {
                if (payMethod != null)
                {
                    List<CreditCard> cards = manager.GetCards(payMethod.ExternalAPIKey)
                        .Where(query =>
                            query.BankEntity == payMethod.ExternalAPIKey &&
                            String.IsNullOrEmpty(query.Description)
                        ).ToList();

                    if (cards != null && cards.Count > 0)
                        return string.Join(",", cards.Select(query => query.CustomerId));
                    return null;
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        public void SetPhoneNumberForNotification(string phone)
        {
            this.PhoneNumberForNotification = phone;
        }

        /// <summary>
        /// Blocks on the async overload with Result, using the logged-in loyalty client's card
        /// code; it returns null when no LoyaltyManager exists.
        /// </summary>
        public CardInformation SetLoyaltyCard()
        {
            if (manager.LoyaltyManager == null)
                return null;

            return SetLoyaltyCard(manager.LoyaltyManager.Client.CodCartao).Result;
        }

        /// <summary>
        /// Set's the loyalty card on the current cart 
        /// </summary>
        /// <param name="codCard">Loyalty Card ID</param>
        public async Task<CardInformation> SetLoyaltyCard(string codCard, bool save = false)
        {
            // An attached local handler replaces the server lookup; the result is whatever
            // LoyaltyCardInformation holds after the handler runs.
            if (LocalLoyaltySetLoyaltyCard != null)
            {
                LocalLoyaltySetLoyaltyCard(this, new LocalLoyaltyEventArgs(codCard, manager));
                return LoyaltyCardInformation;
            }
            // Resetting first keeps earlier rebate and discount selections out of the payload sent
            // with the lookup.
            ResetLoyalty();
            // The payload has no payment fields, the default order time, IsClientUser false, and
            // no client or workstation.
            var json = GetJson(false, null, null, null, false, default);

            CardInformation CartInfo = manager.GetLoyaltyCardStatus(codCard, StoreId, save, json);
            // Success requires a token. Otherwise null is returned and the card and token are left
            // as they were before the call, since the reset does not clear them.
            if (CartInfo != null && CartInfo.Token != null)
            {
                this.LoyaltyCard = CartInfo.CardNumber;
                this.LoyaltyToken = CartInfo.Token;
                this.LoyaltyExtraInfo = CartInfo.ExtraInfo;
                this.LoyaltyCardInformation = CartInfo;
                this.LoyaltyCardInformation.CardNumberOriginal = codCard;

                // The card's tax number overwrites the invoice tax number only when
                // UseLoyaltyTaxNumber is set.
                if (UseLoyaltyTaxNumber)
                    ClientTaxNumber = CartInfo.TaxNumber;
                return CartInfo;
            }
            return null;
        }


        /// <summary>
        /// Defines the option to rebate all vouchers on the current transaction
        /// </summary>
        /// <returns> Returns true if worked or false if it did not</returns>
        public bool RebateLoyaltyAllVouchers()
        {
            // Replaces any existing voucher selection with all of the card's voucher IDs; IDs 5
            // and 7 give "5,7".
            if (LoyaltyCardInformation == null)
                return false;
            if (LoyaltyCardInformation.Vouchers == null || LoyaltyCardInformation.Vouchers.Count == 0)
                return false;
            LoyaltyVouchersToRebate = string.Join(",", LoyaltyCardInformation.Vouchers.Select(x => x.ID));
            return true;
        }

        /// <summary>
        /// Defines the option to rebate all prizes on the current transaction
        /// </summary>
        /// <returns> Returns true if worked or false if it did not</returns>
        public bool RebateLoyaltyAllPrizes()
        {
            if (LoyaltyCardInformation == null)
                return false;
            if (LoyaltyCardInformation.Prizes == null || LoyaltyCardInformation.Prizes.Count == 0)
                return false;
            // Prize IDs are appended to any already selected, so repeated calls add the same IDs
            // again.
            if (LoyaltyPrizesToRebate == null)
                LoyaltyPrizesToRebate = new List<string>();
            foreach (Prize prize in LoyaltyCardInformation.Prizes)
            {
                LoyaltyPrizesToRebate.Add(prize.Id.ToString());
            }
            return true;
        }

        public void AbortLoyalty()
        {
            // A local handler takes precedence. Otherwise the manager is told to abort, using the
            // store, token, cart ID, card and gateway.
            if (LocalLoyaltyAbortLoyalty != null)
            {
                LocalLoyaltyAbortLoyalty(this, new LocalLoyaltyEventArgs(null, manager));
                return;
            }
            manager.AbortLoyalty(storeId, LoyaltyToken, ID.ToString(), LoyaltyCard, LoyaltySistemGateway);
        }

        /// <summary>
        /// Appends the voucher to the comma-separated list without a duplicate check; "5" followed
        /// by "7" gives "5,7". It always returns true.
        /// </summary>
        public bool RebateLoyaltyVoucher(string voucherID)
        {
            if (string.IsNullOrEmpty(LoyaltyVouchersToRebate))
            {
                LoyaltyVouchersToRebate = voucherID;
            }
            else
            {
                LoyaltyVouchersToRebate += ",";
                LoyaltyVouchersToRebate += voucherID;
            }
            return true;
        }

        /// <summary>
        /// Accumulates the amount to rebate, starting from the amount when nothing is set; 2.50
        /// followed by 1.00 gives 3.50.
        /// </summary>
        public bool RebateLoyaltyMoney(decimal amount)
        {
            this.LoyaltyValueToRebate = this.LoyaltyValueToRebate == null ?
                amount : (LoyaltyValueToRebate + amount);
            return true;
        }

        /// <summary>
        /// With a local handler attached the result is always OK; otherwise the outcome comes from
        /// Validate.
        /// </summary>
        public ValidationResult ApplyLoyalty(bool isClientUser = true)
        {
            if (LocalLoyaltyApplyLoyalty != null)
            {
                LocalLoyaltyApplyLoyalty(this, new LocalLoyaltyEventArgs(manager));
                return ValidationResult.OK;
            }
            return Validate(isClientUser);
        }

        /// <summary>
        /// The payload is built with payment fields and the current time as the order time. It is
        /// built outside the try, so an exception from GetJson is not turned into NOTOK.
        /// </summary>
        public ValidationResult ApplyLoyaltyForMB()
        {
            var json = GetJson(true, DateTime.Now, null, null, false, null);
            try
            {
                if (LocalLoyaltyApplyLoyaltyForMB != null)
                {
                    // The local handler runs only when both a card and a token exist, but OK is
                    // returned either way.
                    if (!String.IsNullOrEmpty(LoyaltyCard) && !String.IsNullOrEmpty(LoyaltyToken))
                    {
                        LocalLoyaltyApplyLoyaltyForMB(this, new LocalLoyaltyEventArgs(manager, PayMethod));
                    }
                    return ValidationResult.OK;
                }
                HttpContent content = new StringContent(json, Encoding.UTF8, "application/json");

                var response = manager.http.postRestResponse("api/transaction/applyloyalty", content);
                string respStr = response.ToString();

                // The response is a quoted string. Removing every double quote leaves the bare
                // value, which replaces the current loyalty token.
                LoyaltyToken = respStr.Replace(@"""", "");
            }
            catch (Exception e)
            {
                return ValidationResult.NOTOK;
            }

            return ValidationResult.OK;
        }

        public void SetPayMethod(PaymentMethodStore payMethod)
        {
            this.PayMethod = payMethod;
        }
        #region ZalrenoLoyalty

        public async Task<PinResponse> LoyaltyValidatePIN(string pin)
        {
            // The local handler is expected to store its outcome in LoyaltyPinAuthorized, which is
            // then returned; otherwise the manager validates the PIN with the loyalty extra info
            // and the store.
            if (LocalLoyaltyValidatePIN != null)
            {
                LocalLoyaltyValidatePIN(this, new LocalLoyaltyEventArgs(pin, manager));
                return LoyaltyPinAuthorized;
            }
            return await manager.ZalrenoValiatePin(pin, LoyaltyExtraInfo, storeId);
        }

        public async Task<bool> ZalrenoObtainCardValueUseAuthorization(string cellphone, decimal total)
        {
            if (LocalLoyaltyObtainCardValueUseAuthorization != null)
            {
                // The flag is reset before the handler runs, so a handler that never sets it
                // yields false instead of a stale authorization.
                LoyaltyRebateUseAuthorized = false;
                LocalLoyaltyObtainCardValueUseAuthorization(this, new LocalLoyaltyEventArgs(cellphone, total, manager));
                return LoyaltyRebateUseAuthorized;
            }
            return await manager.ZalrenoObtainCardValueUseAuthorization(LoyaltyCard, cellphone, storeId, total);
        }
        #endregion
    }
}
