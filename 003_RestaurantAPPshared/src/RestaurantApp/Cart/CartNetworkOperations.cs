/*
 * Runs the Cart's payment flows: it checks minimum purchase values, caches the chosen payment
 * method, starts orders or payment-only requests, and polls the server for confirmation. The URL
 * methods return Callback after OrderAndPay or SendPaymentOnly has run, and the OrderAndPay*
 * methods set StatusCart to WaitingForPayment and then wait on GetPaymentConfirmation. The methods
 * share PayMethod, Callback, TransactionId, StatusCart and the ConfirmingPayment flag, so a URL or
 * request method is expected to run before the matching confirmation method.
 */
using System;
using System.Text;

using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Xamarin.Essentials;
using RestaurantApp.Model;
using System.Threading;

namespace RestaurantApp {
    public partial class Cart : GenericObject {
        #region other utilities
        /// <summary>
        /// Loyalty state is reset first, so if the JSON fails to parse, has no
        /// LoyaltyCardInformation, or has a card without a Token, the cart ends with no loyalty
        /// card; parse exceptions are swallowed.
        /// </summary>
        private void GetParssedLoyaltyCard(String content) {
            ResetLoyalty();
            try {
                dynamic LoyaltyCardInformationDynamic = JsonConvert.DeserializeObject(content);

                if (LoyaltyCardInformationDynamic.LoyaltyCardInformation != null) {

                    //Need to insert this in a new object;
                    dynamic emp = JsonConvert.DeserializeObject<CardInformation>(JsonConvert.SerializeObject(LoyaltyCardInformationDynamic.LoyaltyCardInformation));
                    // Only a card that carries a Token is applied to the cart.
                    if (emp != null && emp.Token != null) {
                        LoyaltyCard = emp.CardNumber;

                        LoyaltyToken = emp.Token;

                        LoyaltyExtraInfo = emp.ExtraInfo;

                        LoyaltyCardInformation = emp;
                        LoyaltyCardInformation.CardNumberOriginal = emp.CardNumberOriginal;

                        // The client tax number is replaced by the card's only when
                        // UseLoyaltyTaxNumber is set.
                        if (UseLoyaltyTaxNumber)
                            ClientTaxNumber = emp.TaxNumber;

                    }
                }
            }
            catch (Exception) {

            }
        }
        #endregion

        #region NetworkOperations

        public void SendOrder() {
            StatusCart = StatusCartEnum.PaymentBegins;
        }

        public void SendForPayment() {
            StatusCart = StatusCartEnum.WaitingForPayment;
        }
        public String GetSeqrURL(PaymentMethodStore payMethod, DateTime date) {
            // A minimum of zero turns the check off; with a minimum of 10 and a Total of 8 the
            // method returns null and no order is made.
            if (payMethod.MinimumValueForPurchases > 0 && payMethod.MinimumValueForPurchases > Total) {
                return null;
            }
            PayMethod = payMethod; //Just cache this
            OrderAndPay(date, null, null, true);

            // Replace is case-sensitive, so only uppercase "HTTP" in the callback is turned into
            // "seqr".
            return Callback.Replace("HTTP", "seqr");
        }

        public Cart.ValidationResult OrderAndPaySeqr(DateTime? orderTime = null) {
            StatusCart = Cart.StatusCartEnum.WaitingForPayment;
            var res = GetPaymentConfirmation();
            if (res == Cart.PaymentResult.success) {
                return Cart.ValidationResult.OK;
            }
            return Cart.ValidationResult.PaymentFailed;
        }

        /// <summary>
        /// Any result other than OK, including MinimumValueError, becomes null here, so callers
        /// cannot tell the failure reasons apart.
        /// </summary>
        public String GetSibsURL(PaymentMethodStore payMethod, DateTime date) {
            Cart.ValidationResult res = GetSibsURLValidation(payMethod, date);
            if ((res) != Cart.ValidationResult.OK) {
                return null;
            }

            return Callback;
        }
        public Cart.ValidationResult GetSibsURLValidation(PaymentMethodStore payMethod, DateTime date) {
            String cardsTokens;
            if (payMethod.MinimumValueForPurchases > 0 && payMethod.MinimumValueForPurchases > Total) {
                return Cart.ValidationResult.MinimumValueError;
            }
            // An existing transaction with a non-empty Callback is reused, so repeated calls
            // return the same payment URL without placing a new order.
            if (this.TransactionId > 0 && !String.IsNullOrEmpty(Callback)) {
                return Cart.ValidationResult.OK;
            }
            PayMethod = payMethod; //Just cache this
            cardsTokens = null;
            if (PayMethod.MethodType == PaymentMethodStore.PayMethodType.CREDIT_CARD_SIBS) {
                // For SIBS card payments, the saved cards for this bank entity are deleted before
                // the tokens are collected.
                manager.DeleteAllCards(PayMethod.ExternalAPIKey, true);
                cardsTokens = GetCreditCardTokens(PayMethod);
            }
            return OrderAndPay(date, cardsTokens);
        }

        /// <summary>
        /// Sets TransactionId directly and sends only the payment, skipping the minimum-value check
        /// and the order step.
        /// </summary>
        public String GetSibsURLForTransaction(PaymentMethodStore payMethod, Int64 transactionID) {
            this.TransactionId = transactionID;
            PayMethod = payMethod; //Just cache this
            String cardsTokens = null;
            if (PayMethod.MethodType == PaymentMethodStore.PayMethodType.CREDIT_CARD_SIBS) {
                cardsTokens = GetCreditCardTokens(PayMethod);
            }

            SendPaymentOnly(cardsTokens);

            return Callback;
        }

        /// <summary>
        /// The JSON is built by hand; transaction 42 with code 3 gives
        /// {"TransactionId":42,"PaymentCode":3}, and a Token field is added only when a token is
        /// given. Any failure in the post or in parsing the response returns
        /// StoreCommunicationFailure.
        /// </summary>
        public Cart.ValidationResult RequestToPayWithAltice(Int64 transactionID, String token, Int32 MethodTypeId) {
            try {
                string data = "{";

                data += "\"TransactionId\":" + transactionID.ToString() + ",";
                data += "\"PaymentCode\":" + MethodTypeId.ToString();
                if (token != null) {
                    data += ",\"Token\":\"" + token + "\"";
                }

                data += "}";



                HttpContent content = new StringContent(data, Encoding.UTF8, "application/json");
                String response = manager.http.postRestResponse("api/transaction/pay", content, false);

                ParseOrderResponse(response);
            }
            catch (Exception) {
                return Cart.ValidationResult.StoreCommunicationFailure;
            }

            return Cart.ValidationResult.OK;
        }
        public Cart.ValidationResult OrderAndPaySibs(DateTime? orderTime = null, DateTime? cardExpiryDate = null) {
            StatusCart = Cart.StatusCartEnum.WaitingForPayment;
            bool pay = GetPaymentConfirmation(cardExpiryDate: cardExpiryDate) == Cart.PaymentResult.success;
            // Callback is cleared whatever the result, so a later GetSibsURLValidation call starts
            // a new order instead of reusing this URL.
            Callback = "";
            if (pay) {
                return Cart.ValidationResult.OK;
            }
            return Cart.ValidationResult.PaymentFailed;
        }

        public Cart.ValidationResult OrderAndPayAltice() {
            StatusCart = Cart.StatusCartEnum.WaitingForPayment;
            // Passing null attempts makes this a top-level call, so it is subject to the
            // ConfirmingPayment guard.
            bool pay = GetPaymentConfirmation(attempts: null) == Cart.PaymentResult.success;

            Callback = "";
            if (pay) {
                return Cart.ValidationResult.OK;
            }
            return Cart.ValidationResult.PaymentFailed;
        }

        /// <summary>
        /// ConfirmingPayment works as a re-entry flag: a second top-level call while a confirmation
        /// is running returns wait. Retries pass attempts, so they skip the guard, and at most one
        /// retry follows the first request.
        /// </summary>
        public Cart.PaymentResult GetPaymentConfirmation(Int32? attempts = null, DateTime? cardExpiryDate = null) {

            if (ConfirmingPayment && attempts == null) {
                return Cart.PaymentResult.wait;
            }
            ConfirmingPayment = true;
            String url = String.Format("api/transaction/payment/get?transactionId={0}", TransactionId);
            if (attempts != null) {
                // A retry sends its attempt count to the server and waits two seconds before
                // asking again.
                url += "&attempts=" + attempts.ToString();

                //delay for request
                Thread.Sleep(2000);
            }

            // This request goes through a separate client obtained with Clone(120) instead of the
            // shared one.
            HTTPUtils httpTimeOut = manager.http.Clone(120);
            DateTime beginTime = DateTime.Now;
            String storeToken = null;

            try {
                // A missing Paid or LatestResultCode field throws, which sends control to the
                // catch block below.
                var json = JObject.Parse(httpTimeOut.getRestResponse(url));
                String Paid = json["Paid"].ToString();
                String ResultCode = json["LatestResultCode"].ToString();
                this.ShortTransactionId = json["ShortTransactionId"].ToString();
                // Token is optional; when it is absent the exception is swallowed and storeToken
                // stays null.
                try {
                    //Save Altive Token For Later Usage
                    storeToken = json["Token"].ToString();
                }
                catch { }

                if (Paid == "True") {
                    //Save Store Token #Altice

                    if (!String.IsNullOrEmpty(storeToken)) {
                        try {
                            CreditCard card = new CreditCard() { StoreId = this.storeId, Description = null, CustomerId = storeToken, SourceId = "" };
                            // Without a given expiry date, the saved card gets a fixed far-future
                            // date.
                            card.ExpireDate = cardExpiryDate ?? new DateTime(2099, 1, 1);
                            card.BankEntity = PayMethod?.ExternalAPIKey;

                            manager.SaveCard(card, bankEntity: PayMethod?.ExternalAPIKey);
                        }
                        catch { }
                    }
                    StatusCart = Cart.StatusCartEnum.PaymentOK;
                    ConfirmingPayment = false;
                    return Cart.PaymentResult.success;
                } else {
                    // not paid, StatusCart remains WaitingForPayment

                    if ((ResultCode == "REJECTED") || (ResultCode == "CANCELED")) {
                        // A rejected or cancelled payment clears the flag and is not retried.
                        ConfirmingPayment = false;


                        return Cart.PaymentResult.rejected;
                    } else {
                        if (attempts == null) {
                            // The attempt count comes from how long the first request took: 7
                            // seconds gives 7/2+1 = 4.5, which is cast to 4.
                            double tempo = (DateTime.Now - beginTime).TotalSeconds;
                            return GetPaymentConfirmation(attempts: (Int32)(tempo / 2 + 1), cardExpiryDate: cardExpiryDate);
                        }
                    }
                }
            }
            catch (Exception) {
                // timeout expired, StatusCartis still WaitingForPayment
                if (attempts == null) {
                    // The same count is used after a failure; a request that fails after 120
                    // seconds gives 61 attempts.
                    double tempo = (DateTime.Now - beginTime).TotalSeconds;

                    return GetPaymentConfirmation(attempts: (Int32)(tempo / 2 + 1), cardExpiryDate: cardExpiryDate);
                }
            }
            // Control reaches this point only from a retry that was neither paid nor rejected, or
            // whose request failed, so the flag is cleared and wait is returned.
            ConfirmingPayment = false;
            return Cart.PaymentResult.wait;
        }


        #endregion
    }
}
