/*
 * Raises the cart's change and payment events and checks the cart before payment. Validate returns
 * at the first failing check, then builds a discount from the rebate balance, the chosen prizes
 * and the chosen vouchers, capped at the total. With a loyalty card and token set, it posts the
 * cart and keeps the token that comes back. A 400 answer carrying a loyalty error code is passed
 * through, and any other failure becomes StoreCommunicationFailure.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using RestaurantApp.Model;

namespace RestaurantApp
{
    public partial class Cart : GenericObject
    {
        internal void OnCartChanged(CartChangedEventArgs e)
        {
            CartChanged?.Invoke(this, e);
        }

        private void OnPaymentCompleted(EventArgs e)
        {
            PaymentCompleted?.Invoke(this, e ?? EventArgs.Empty);
        }

        /// <summary>
        /// Validates the order before its payment (products, store open, minimum value of the payment method) and applies
        /// the loyalty chosen on it: the prizes, vouchers and balance to rebate become the cart's discount, and the loyalty
        /// transaction is applied on the server (its token is kept, as in ApplyLoyaltyForMB).
        /// </summary>
        public ValidationResult Validate(bool isClientUser)
        {
            this.IsClientUser = isClientUser;
            StatusCart = StatusCartEnum.ValidationNotOk;

            if (this.Lines.Count == 0 && CartType != CartTypeEnum.GetLoyaltySubscription)
                return ValidationResult.InvalidProducts;
            if (!this.Store.isOpenOnDate(DateTime.Now))
                return ValidationResult.ErrorReservationBusinessHour;
            // With no pay method the lifted comparison is false, so the minimum check passes.
            if (isClientUser && this.PayMethod?.MinimumValueForPurchases > this.Total)
                return ValidationResult.MinimumValueError;

            decimal discount = LoyaltyValueToRebate ?? 0;
            if (LoyaltyCardInformation != null)
            {
                discount += LoyaltyCardInformation.Prizes?.Where(x => LoyaltyPrizesToRebate?.Contains(x.Id.ToString()) == true).Sum(x => x.DiscountValue) ?? 0;
                // A percentage voucher takes its share of Total: 10% of a 40 total gives 4, and
                // with a rebate of 5 and a prize of 3 the discount is 12, while on a total of 10
                // the cap makes it 10.
                discount += LoyaltyCardInformation.Vouchers?.Where(x => LoyaltyVouchersToRebateArray.Contains(x.ID))
                    .Sum(x => x.VoucherType == Voucher.VoucherTypeEnum.Percentage ? Total * x.Value / 100 : x.Value) ?? 0;
            }
            DiscountLoyalty = Math.Min(discount, Total);
            DiscountValue = DiscountLoyalty;

            if (!String.IsNullOrEmpty(LoyaltyCard) && !String.IsNullOrEmpty(LoyaltyToken))
            {
                try
                {
                    HttpContent content = new StringContent(GetJson(false, DateTime.Now, null, ClientID, isClientUser, Workstation), Encoding.UTF8, "application/json");
                    // The answer is a JSON string, so its quotes are stripped to keep the bare
                    // token.
                    LoyaltyToken = manager.http.postRestResponse("api/transaction/applyloyalty", content).Replace(@"""", "");
                }
                catch (HTTPException e)
                {
                    if (e.Code == HttpStatusCode.BadRequest)
                    {
                        try
                        {
                            var errorCode = (ValidationResult)(int)JObject.Parse(e.MessageException)["ErrorCode"];
                            // Only codes inside the loyalty range of ValidationResult pass
                            // through. An unreadable body or any other code falls to
                            // StoreCommunicationFailure, with the discount already set.
                            if (errorCode >= ValidationResult.LoyaltyProductNotAvailable && errorCode <= ValidationResult.LoyaltyVoucherInvalid)
                                return errorCode;
                        }
                        catch (Exception) { }
                    }
                    return ValidationResult.StoreCommunicationFailure;
                }
                catch (Exception)
                {
                    return ValidationResult.StoreCommunicationFailure;
                }
            }

            StatusCart = StatusCartEnum.ValidationOk;
            return ValidationResult.OK;
        }
    }
}
