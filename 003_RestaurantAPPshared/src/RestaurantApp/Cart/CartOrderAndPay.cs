/*
 * Places a cart's order on the server and runs each payment flow. Most OrderAndPay* entry points
 * set PayMethod, often set StatusCart to WaitingForPayment, and then call OrderAndPay with a
 * flow-specific token string. OrderAndPay validates the cart, posts JSON built by GetJson, and
 * copies the server's reply onto the cart through ParseOrderResponse. Flows that need confirmation
 * then call GetPaymentConfirmation and mark the cart PaymentOK only on success. Once a
 * TransactionId greater than zero is stored, later OrderAndPay calls post only to the pay
 * endpoint, so a retried payment reuses that transaction. Order posts through GetJson(false, ...)
 * without a token.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestaurantApp.Model;

namespace RestaurantApp
{
    public partial class Cart : GenericObject
    {
        #region Mbway

        //Obter Token inicial e evitar salvar no carrinho troca do utilizador
        public string GetMBWayToken(string phone, out decimal newTotal, out string description)
        {
            // The total is formatted with two decimals and any comma is replaced by a dot, so a
            // culture that writes 12,50 still sends total=12.50; the phone goes into the query
            // string exactly as given.
            string url = $"api/transaction/GetMBWayTokenWihtPromotion?storeId={StoreId}&phone={phone}&total={TotalWithDiscount.ToString("0.00").Replace(",", ".")}";

            // These defaults are what the caller receives when the request yields null or throws:
            // the unchanged discounted total and an empty description.
            newTotal = this.TotalWithDiscount;
            description = "";
            try
            {
                var result = this.manager.http.getRestResponse(url);
                if (result != null)
                {
                    // On success the phone is kept in MBWayPhone for OrderAndPayMBWAYToken, and
                    // the server's total and description replace the defaults; the cart's own
                    // totals are not changed here.
                    var response = Utils.Deserialize<MBWayToken>(result);
                    this.MBWayPhone = phone;
                    newTotal = response.NewTotal;
                    description = response.Description;
                    return response.Token;
                }
                else return null;
            }
            catch (Exception ex)
            {
                // Any failure, including deserialization, returns null while newTotal and
                // description keep their defaults.
                return null;
            }
        }
        #endregion


        /// <summary>
        /// Pays with a stored card by joining its CustomerId and SourceId with '&amp;' into the
        /// token, with saving turned off. A null card fails at once without touching the cart
        /// state.
        /// </summary>
        public ValidationResult OrderAndPayStripe(PaymentMethodStore payMethod, CreditCard card, DateTime? orderTime = null)
        {
            if (card == null)
                return ValidationResult.PaymentFailed;
            else
                return OrderAndPayStripe(payMethod, card.CustomerId + "&" + card.SourceId, orderTime, false, null, null, null);
        }

        /// <summary>
        /// On success, when saveCard is set, the server's ResponseToken is split back into customer
        /// and source parts so the card can be stored.
        /// </summary>
        public ValidationResult OrderAndPayStripe(PaymentMethodStore payMethod, string token, DateTime? orderTime = null, bool saveCard = false, string cardDescription = null, int? year = null, int? month = null)
        {
            this.StatusCart = StatusCartEnum.WaitingForPayment;
            // The marker travels inside the token string that OrderAndPay sends; for example,
            // "tok" becomes "tok&SaveCard".
            if (saveCard)
                token += "&SaveCard";
            this.PayMethod = payMethod;

            ValidationResult result = OrderAndPay(orderTime, token);

            if (result != ValidationResult.OK)
                return result;

            // The order has already been placed at this point, and StatusCart stays
            // WaitingForPayment until confirmation reports success.
            PaymentResult paymentResult = GetPaymentConfirmation();

            if (paymentResult == PaymentResult.success)
            {
                try
                {
                    // ResponseToken is split as customer&source. With fewer than two parts, or
                    // with a null year or month, the indexing or .Value throws and the catch skips
                    // saving without failing the payment.
                    if (saveCard && this.ResponseToken != null)
                    {
                        // ExpireDate is the first day of the month after the given one: month 5
                        // gives the first of month 6, and month 12 rolls into January of the next
                        // year.
                        var card = new CreditCard()
                        {
                            StoreId = this.storeId,
                            Description = cardDescription,
                            CustomerId = (this.ResponseToken.Split(new char[] { '&' }))[0],
                            SourceId = (this.ResponseToken.Split(new char[] { '&' }))[1],
                            ExpireDate = new DateTime(year.Value, month.Value, 1).AddMonths(1),
                            BankEntity = payMethod.ExternalAPI
                        };
                        manager.SaveCard(card, payMethod.ExternalAPI);
                    }
                }
                catch
                {
                    //ignored
                }
                // Reached whenever confirmation succeeded, whether or not the card was saved.
                StatusCart = StatusCartEnum.PaymentOK;
                return ValidationResult.OK;
            }
            else
                return ValidationResult.PaymentFailed;
        }

        /// <summary>
        /// The amount tendered is sent as the token, formatted like 20.00 with a dot. No
        /// confirmation step follows, so a successful order is marked PaymentOK directly.
        /// </summary>
        public ValidationResult OrderAndPayStoreCash(PaymentMethodStore payMethod, double payWith, DateTime? orderTime = null, bool IsClientUser = true, int? workstation = null, string clientNameAlias = null,long? clientID = null)
        {
            this.PayMethod = payMethod;

            ValidationResult result = OrderAndPay(orderTime, payWith.ToString("0.00").Replace(",", "."), clientID, IsClientUser, workstation, clientNameAlias);
            if (result == ValidationResult.OK)
                StatusCart = StatusCartEnum.PaymentOK;
            return result;
        }

        /// <summary>
        /// Works like the cash flow, but LoyaltyCard and LoyaltyToken are cleared before the order
        /// JSON is built, and no client ID is passed.
        /// </summary>
        public ValidationResult OrderAndPayUnifo(PaymentMethodStore payMethod, double payWith, DateTime? orderTime = null, bool IsClientUser = true, int? workstation = null)
        {
            this.PayMethod = payMethod;
            this.LoyaltyCard = null;
            this.LoyaltyToken = null;
            ValidationResult result = OrderAndPay(orderTime, payWith.ToString("0.00").Replace(",", "."), null, IsClientUser, workstation);
            if (result == ValidationResult.OK)
                StatusCart = StatusCartEnum.PaymentOK;
            return result;
        }

        /// <summary>
        /// No token is sent, and the cart becomes PaymentOK only after GetPaymentConfirmation
        /// reports success; StatusCart is not set to WaitingForPayment first.
        /// </summary>
        public ValidationResult OrderAndPayStoreCard(PaymentMethodStore payMethod, DateTime? orderTime = null, bool IsClientUser = true, int? workstation = null)
        {
            this.PayMethod = payMethod;

            ValidationResult result = OrderAndPay(orderTime, null, null, IsClientUser, workstation);

            if (result != ValidationResult.OK)
                return result;

            PaymentResult paymentResult = GetPaymentConfirmation();

            if (paymentResult == PaymentResult.success)
            {
                StatusCart = StatusCartEnum.PaymentOK;
                return ValidationResult.OK;
            }
            else
                return ValidationResult.PaymentFailed;
        }

        /// <summary>
        /// Returns SymeLioRequest after ordering, or null when two OrderAndPay attempts both fail.
        /// StatusCart is set to PaymentOK before the order is placed.
        /// </summary>
        public string OrderAndPayMB(PaymentMethodStore payMethod, DateTime? orderTime = null, bool IsClientUser = true, int? workstation = null,string clientNameAlias = null)
        {
            this.PayMethod = payMethod;
            this.StatusCart = StatusCartEnum.PaymentOK;
            // When the store's LoyaltySystem is 4, loyalty data is cleared from the cart before
            // ordering.
            if (this.Store.store.LoyaltySystem == 4)
                this.CleanLoyalty();
            // A failed attempt is retried once with the same arguments. If the first attempt
            // stored a TransactionId, the second goes through SendPaymentOnly.
            if (OrderAndPay(orderTime, null, null, IsClientUser, workstation, clientNameAlias) != ValidationResult.OK)
                if (OrderAndPay(orderTime, null, null, IsClientUser, workstation, clientNameAlias) != ValidationResult.OK)
                    return null;
            return this.SymeLioRequest;
        }

        public ValidationResult OrderAndPayMBWAYToken(string token)
        {
            // Date must have a value; it is converted to UTC and formatted with its offset.
            var localTime = this.Date.Value.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:sszzz");
            // Joins Usertoken, token, Date ticks, the UTC time and MBWayPhone with '#', and passes
            // the result as the phone argument. MBWayPhone comes from GetMBWayToken, and PayMethod
            // must already be set because OrderAndPayMBWAY reads its MethodType.
            var stringTime = Usertoken + "#" + token + "#" + this.Date.Value.Ticks + "#" + localTime + "#" + this.MBWayPhone;
            ValidationResult result = OrderAndPayMBWAY(PayMethod, stringTime, this.OrderDateTime);
            if (result == ValidationResult.OK)
                StatusCart = StatusCartEnum.PaymentOK;
            return result;
        }



        public ValidationResult OrderAndPayWayletToken(PaymentMethodStore payMethod, string token, DateTime? orderTime = null, int? workstation = null)
        {
            this.StatusCart = StatusCartEnum.WaitingForPayment;
            this.PayMethod = payMethod; 
            // A missing order time becomes DateTime.Now here, and IsClientUser takes the cart's
            // current value rather than a parameter.
            ValidationResult result = OrderAndPay(orderTime != null ? orderTime.Value : DateTime.Now, token, null, this.IsClientUser, workstation);

            if (result != ValidationResult.OK)
                return result;

            PaymentResult paymentResult = GetPaymentConfirmation();

            if (paymentResult == PaymentResult.success)
            {
                this.StatusCart = StatusCartEnum.PaymentOK;
                return ValidationResult.OK;
            }
            return ValidationResult.PaymentFailed;
        }





        public ValidationResult OrderAndPayMBWAY(PaymentMethodStore payMethod, String phone, DateTime? orderTime = null, bool IsClientUser = true, int? workstation = null)
        {
            this.StatusCart = StatusCartEnum.WaitingForPayment;
            this.PayMethod = payMethod;
            string paymentData = phone;
            // For MethodType MBWAY_DPG, #servertoserver# is appended to the phone before it is
            // sent as the token; other types send the phone alone.
            if (payMethod.MethodType == PaymentMethodStore.PayMethodType.MBWAY_DPG)
            {
                paymentData += "#servertoserver#";
            }
            ValidationResult result = OrderAndPay(orderTime != null ? orderTime.Value : DateTime.Now, paymentData, null, IsClientUser, workstation);

            if (result != ValidationResult.OK)
                return result;

            PaymentResult paymentResult = GetPaymentConfirmation();

            if (paymentResult == PaymentResult.success)
            {
                StatusCart = StatusCartEnum.PaymentOK;
                return ValidationResult.OK;
            }
            return ValidationResult.PaymentFailed;
        }

        public ValidationResult GetAlticePayQRCODE(PaymentMethodStore payMethod, DateTime? orderTime = null, bool IsClientUser=true, int? workstation = null)
        {
            // Any exception, including one from confirmation, becomes PaymentFailed.
            try
            {
                this.StatusCart = StatusCartEnum.WaitingForPayment;
                long? state = null;
                this.PayMethod = payMethod;
                // IsClientUser is sent as false whatever the parameter says, so OrderAndPay skips
                // its minimum-purchase check; state passes a null client ID.
                ValidationResult result = OrderAndPay(orderTime != null ? orderTime.Value : DateTime.Now, null, state,false,workstation);

                if (result != ValidationResult.OK)
                    return result;

                PaymentResult paymentResult = GetPaymentConfirmation();

                if (paymentResult == PaymentResult.success)
                {
                    this.StatusCart = StatusCartEnum.PaymentOK;
                    return ValidationResult.OK;
                }
                return ValidationResult.PaymentFailed;
            }
            catch (System.Exception e)
            {
                return ValidationResult.PaymentFailed;
            }
        }

        /// <summary>
        /// Places the order and returns the Callback stored by ParseOrderResponse; confirmation is
        /// left to the parameterless overload.
        /// </summary>
        public string OrderAndPayAlticePay(PaymentMethodStore payMethod, CreditCard card, DateTime? orderTime = null, bool IsClientUser = true, int? workstation = null,long? clientID = null)
        {
            this.StatusCart = StatusCartEnum.WaitingForPayment;
            // A positive minimum above Total returns null before PayMethod is set; for example, a
            // minimum of 10 with a Total of 8 returns null.
            if (payMethod.MinimumValueForPurchases > 0 && payMethod.MinimumValueForPurchases > this.Total)
            {
                return null;
            }

            this.PayMethod = payMethod;
            // card must not be null, because its CustomerId is sent as the token.
            ValidationResult result = OrderAndPay(orderTime != null ? orderTime.Value : DateTime.Now, card.CustomerId, clientID, IsClientUser, workstation);

            return Callback;
        }

        /// <summary>
        /// Only polls GetPaymentConfirmation; PayMethod and the order come from an earlier
        /// OrderAndPayAlticePay call.
        /// </summary>
        public ValidationResult OrderAndPayAlticePay()
        {
            this.StatusCart = StatusCartEnum.WaitingForPayment;
            if (GetPaymentConfirmation() == PaymentResult.success)
                return ValidationResult.OK;
            else
                return ValidationResult.PaymentFailed;
        }

        /// <summary>
        /// There is no confirmation step, so a successful order is marked PaymentOK at once.
        /// </summary>
        public ValidationResult OrderAndPayPayPal(PaymentMethodStore payMethod, string token, DateTime? orderTime = null, bool IsClientUser = true, int? workstation = null)
        {
            this.StatusCart = StatusCartEnum.WaitingForPayment;
            long? state = null;
            this.PayMethod = payMethod;
            ValidationResult result = OrderAndPay(orderTime != null ? orderTime.Value : DateTime.Now, token, state, IsClientUser, workstation);

            if (result != ValidationResult.OK)
                return result;

            this.StatusCart = StatusCartEnum.PaymentOK;
            return ValidationResult.OK;
        }

        public ValidationResult OrderAndPay360City(PaymentMethodStore payMethod, string phone, DateTime? orderTime = null, bool IsClientUser = true)
        {
            this.StatusCart = StatusCartEnum.WaitingForPayment;
            this.PayMethod = payMethod;
            // The phone is sent as the token, and IsClientUser is passed as false, which skips the
            // minimum-purchase check.
            ValidationResult result = OrderAndPay(orderTime != null ? orderTime.Value : DateTime.Now, phone, null,false);

            if (result != ValidationResult.OK)
                return result;

            PaymentResult paymentResult = GetPaymentConfirmation();

            if (paymentResult == PaymentResult.success)
            {
                StatusCart = StatusCartEnum.PaymentOK;
                return ValidationResult.OK;
            }
            return ValidationResult.PaymentFailed;
        }

        /// <summary>
        /// Maps the mobilePayment status onto StatusCart and raises PaymentCompleted if a handler
        /// is attached. Only an OK status goes on to place the order through OrderAndPay with no
        /// token.
        /// </summary>
        private ValidationResult ProcessPayment(DateTime? orderTime)
        {
            if (mobilePayment.PaymentStatus == MobilePayment.PaymentStatusEnum.OK)
                StatusCart = StatusCartEnum.PaymentOK;
            else
                StatusCart = StatusCartEnum.PaymentNotOK;

            if (PaymentCompleted != null)
                OnPaymentCompleted(null);

            if (mobilePayment.PaymentStatus == MobilePayment.PaymentStatusEnum.OK)
                return OrderAndPay(orderTime);
            else
                return ValidationResult.PaymentFailed;
        }

        /// <summary>
        /// Used once a TransactionId exists. Posts the current cart JSON to the pay endpoint
        /// instead of creating a new order, reusing the OrderDateTime, ClientID, IsClientUser and
        /// Workstation stored by OrderAndPay.
        /// </summary>
        private ValidationResult SendPaymentOnly(string token = null)
        {
            try
            {
                var data = new StringContent(this.GetJson(true, OrderDateTime, token,ClientID,IsClientUser,Workstation), Encoding.UTF8, "application/json");
                var result = manager.http.postRestResponse("api/transaction/pay", data);
                ParseOrderResponse(result);
            }
            catch (HTTPException e)
            {
                // A BadRequest body with ErrorCode 210 or 143 yields TransactionAlreadyPaid and
                // records the ShortTransactionId from ErrorObject. Any other error, or a body that
                // fails to parse, counts as a communication failure.
                if (e.Code == HttpStatusCode.BadRequest)
                {
                    try
                    {
                        JObject jsonResult = JObject.Parse(e.MessageException);
                        int errorCode = (int)jsonResult["ErrorCode"];

                        if (errorCode == 210 || errorCode == 143)
                        {
                            var err = (JObject)jsonResult["ErrorObject"];
                            this.ShortTransactionId = (string)err["ShortTransactionId"];
                            return ValidationResult.TransactionAlreadyPaid;
                        }
                    }
                    catch (Exception ex) { }
                }
                return ValidationResult.StoreCommunicationFailure;
            }
            catch (Exception)
            {
                return ValidationResult.StoreCommunicationFailure;
            }

            return ValidationResult.OK;
        }

        private void ParseOrderResponse(string response)
        {
            // Copies the server reply onto the cart. The TransactionId set here is what sends
            // later OrderAndPay calls down the pay-only path.
            OrderResponse orderResponse = RestaurantApp.Manager.ParseOrderResponse(response);
            this.Callback = orderResponse.Callback;
            this.TransactionId = orderResponse.TransactionID;
            this.ExternalAccumulator = orderResponse.ExternalAccumulator;
            this.ShortTransactionId = orderResponse.ShortTransactionID;
            this.CurrentPaymentId = orderResponse.TransactionPaymentID;
            ResponseToken = orderResponse.Token;
            LoyaltyToken = orderResponse.LoyaltyToken;

            // For DeliverHere with a QR code, the SymeLio process ID is saved when the stored
            // accumulator token differs from the QR code or the reply carries a positive ID. A
            // matching token with no ID leaves the saved ID unchanged, and the accumulator token
            // is cleared in both cases.
            if (this.DeliveryType == DeliveryTypeEnum.DeliverHere && !String.IsNullOrWhiteSpace(manager.QRCode))
            {
                long newSymeLioID = orderResponse.SymeLioProcessID.GetValueOrDefault(0L);
                if (manager.GetAccumulatorToken() != manager.QRCode || newSymeLioID > 0)
                    manager.SaveSymeLioProcessID(newSymeLioID);
                manager.SaveAccumulatorToken(null);
            }
        }

        /// <summary>
        /// Steps run in order: empty-cart check (loyalty subscriptions exempt), order-time default,
        /// business hours, minimum value, then the server call.
        /// </summary>
        public ValidationResult OrderAndPay(DateTime? orderTime, string token = null, long? clientID = null, bool IsClientUser = true, int? workstation = null, string clientNameAlias = null)
        {
            if (this.Lines.Count == 0 && CartType != CartTypeEnum.GetLoyaltySubscription)
                return ValidationResult.InvalidProducts;
            // A missing time, or any year before 2000 such as a default DateTime, becomes 15
            // minutes from now.
            if (!orderTime.HasValue || orderTime.Value.Year < 2000)
                orderTime = DateTime.Now.AddMinutes(15);

            // These fields are stored before any check can fail, so a later SendPaymentOnly reuses
            // them.
            this.OrderDateTime = orderTime;
            this.Workstation = workstation;
            this.ClientID = clientID;
            this.IsClientUser = IsClientUser;

            if (!this.Store.isOpenOnDate(orderTime.Value))
                return ValidationResult.ErrorReservationBusinessHour;

            // The minimum-purchase check applies only to client users with a PayMethod, and never
            // to loyalty-subscription carts. It compares Total, so a minimum of 10 with a Total of
            // 9.99 fails.
            if (this.IsClientUser)
            {
                if (this.PayMethod != null)
                    if (this.PayMethod.MinimumValueForPurchases > this.Total && CartType != CartTypeEnum.GetLoyaltySubscription)
                        return ValidationResult.MinimumValueError;
            }

            // A positive TransactionId skips client creation and delivery routing, and the token
            // goes to the pay endpoint.
            if (this.TransactionId != null)
                if (this.TransactionId.Value > 0)
                    return SendPaymentOnly(token);

            try
            {
                // For a non-client delivery to an address with ID 0, a client is created first.
                // Its address, entity and client IDs are written back before GetJson runs, and a
                // null result aborts as a communication failure.
                if (!IsClientUser && this.DeliveryType == DeliveryTypeEnum.Delivery && this.delivery != null && delivery.Address != null && delivery.Address.AddressID == 0)
                {
                    var newClient = this.manager.CreateClientForStore(this.StoreId, this.delivery.ClientName, this.delivery.ClientEmailAddress, this.delivery.ClientPhoneNumber, this.ClientTaxNumber, delivery.Address.Street, delivery.Address.ZipCode, delivery.Address.ZipCodeCity);
                    if (newClient == null)
                        return ValidationResult.StoreCommunicationFailure;
                    delivery.Address.AddressID = newClient.AddressID.GetValueOrDefault();
                    delivery.Address.EntityID = newClient.EntityID;
                    ClientID = (long)newClient.ClientID;
                }

                string json = this.GetJson(true, orderTime, token, ClientID, IsClientUser, workstation);
                string result = "";

                // Delivery-style types, or NONE with at least one resource, post to the
                // orderandpay endpoint. TableReservation with a reservation goes through
                // Reservation.NewReservation, and any other combination sends nothing yet still
                // returns OK.
                if (this.DeliveryType == DeliveryTypeEnum.DeliverHere || this.DeliveryType == DeliveryTypeEnum.Delivery || this.DeliveryType == DeliveryTypeEnum.TakeAway || this.DeliveryType == DeliveryTypeEnum.Restaurant || (this.DeliveryType == DeliveryTypeEnum.NONE && Resources.Count > 0))
                {
                    var data = new StringContent(json, Encoding.UTF8, "application/json");
                    result = manager.http.postRestResponse("api/transaction/orderandpay", data);
                    ParseOrderResponse(result);
                }
                else if (this.DeliveryType == DeliveryTypeEnum.TableReservation && reservation != null)
                {
                    var store = manager.GetStore(this.StoreId);
                    Reservation.ReservationResult resultReservation = Reservation.NewReservation(manager, store, reservation.Name, reservation.Date, reservation.People, reservation.Notes, json, true, out long res, out _, out _, null, out result);
                    // The reply is parsed before the reservation result is checked, so transaction
                    // data is kept even when the reservation fails.
                    ParseOrderResponse(result);
                    if (resultReservation != Reservation.ReservationResult.OK)
                    {
                        if (resultReservation == Reservation.ReservationResult.ErrorStoreBusinessHour)
                            return ValidationResult.ErrorReservationBusinessHour;
                        else if (resultReservation == Reservation.ReservationResult.ErrorStoreAllowReservations)
                            return ValidationResult.ErrorReservation;
                        return ValidationResult.ErrorReservation;
                    }
                }
            }
            catch (HTTPException e)
            {
                if (e.Code == HttpStatusCode.BadRequest)
                { 
                    try
                    {
                        JObject jsonResult = JObject.Parse(e.MessageException);
                        int errorCode = (int)jsonResult["ErrorCode"];

                        // Codes from 1421102 to 1421125 are reported as declined, except 1421113,
                        // which is reported as alias unknown.
                        if (errorCode >= 1421102 && errorCode <= 1421125)
                        {
                            if (errorCode == 1421113)
                                return ValidationResult.PaymentFailedMBWAYAliasUnknown;
                            return ValidationResult.PaymentFailedMBWAYOperationDeclined;
                        }

                        if (errorCode == 14221 || errorCode == 14231 || errorCode == 142)
                            return ValidationResult.PaymentFailed;
                        if (errorCode == 241)
                            return ValidationResult.InvalidQRCode;
                        if (errorCode == 243)
                            return ValidationResult.MaxRerquests;
                        if (errorCode == 244)
                            return ValidationResult.ProductNotAvailable;

                        if (errorCode == 210 || errorCode == 143)
                        {
                            var err = (JObject)jsonResult["ErrorObject"];
                            this.ShortTransactionId = (string)err["ShortTransactionId"];
                            return ValidationResult.TransactionAlreadyPaid;
                        }
                    }
                    catch (Exception ex) { }
                }
                // Reached for errors other than BadRequest, for unlisted codes, and for a body
                // that cannot be parsed.
                return ValidationResult.StoreCommunicationFailure;
            }
            catch (Exception)
            {
                return ValidationResult.StoreCommunicationFailure;
            }

            return ValidationResult.OK;
        }

        /// <summary>
        /// Places an order without payment data, passing false and a null token to GetJson. Unlike
        /// OrderAndPay, it does not store the client ID, client-user flag or workstation on the
        /// cart.
        /// </summary>
        public ValidationResult Order(DateTime? orderTime = null, long? clientID = null, bool IsClientUser = true, int? workstation = null)
        {
            if (this.Lines.Count == 0 && CartType != CartTypeEnum.GetLoyaltySubscription)
                return ValidationResult.InvalidProducts;

            if (!orderTime.HasValue || orderTime.Value.Year < 2000)
                orderTime = DateTime.Now.AddMinutes(15);

            // Loyalty-subscription carts skip the business-hours check here, whereas OrderAndPay
            // checks it for every cart.
            if (CartType != CartTypeEnum.GetLoyaltySubscription && !this.Store.isOpenOnDate(orderTime.Value))
                return ValidationResult.ErrorReservationBusinessHour;

            string json = this.GetJson(false, orderTime, null, clientID, IsClientUser, workstation);
            if (this.DeliveryType == DeliveryTypeEnum.Delivery || this.DeliveryType == DeliveryTypeEnum.TakeAway || this.DeliveryType == DeliveryTypeEnum.DeliverHere || this.DeliveryType == DeliveryTypeEnum.Restaurant || (this.DeliveryType == DeliveryTypeEnum.NONE && Resources.Count > 0))
            {
                try
                {
                    var data = new StringContent(json, Encoding.UTF8, "application/json");
                    var result = manager.http.postRestResponse("api/transaction/order", data);
                    ParseOrderResponse(result);
                }
                catch (HTTPException e)
                {
                    // A BadRequest with ErrorCode 241 gives InvalidQRCode; any other HTTP error
                    // counts as a communication failure.
                    if (e.Code == HttpStatusCode.BadRequest)
                    {
                        JObject jsonResult = JObject.Parse(e.MessageException);
                        int errorCode = (int)jsonResult["ErrorCode"];

                        if (errorCode == 241)
                            return ValidationResult.InvalidQRCode;
                    }
                    return ValidationResult.StoreCommunicationFailure;
                }
            }
            // This is a separate if rather than an else, and its reply is not passed to
            // ParseOrderResponse, so reservations placed here store no transaction data.
            if (this.DeliveryType == DeliveryTypeEnum.TableReservation && reservation != null)
            {
                var store = manager.GetStore(this.StoreId);
                Reservation.ReservationResult resultReservation = Reservation.NewReservation(manager, store, reservation.Name, reservation.Date, reservation.People, reservation.Notes, json, false, out long res, out string url, out long idtrans, null, out string result);
                if (resultReservation == Reservation.ReservationResult.ErrorStoreBusinessHour)
                    return ValidationResult.ErrorReservationBusinessHour;
                if (resultReservation != Reservation.ReservationResult.OK)
                    return ValidationResult.ErrorReservation;
            }
            // Any other delivery type reaches this point without sending a request and reports OK.
            return ValidationResult.OK;
        }
    }
}
