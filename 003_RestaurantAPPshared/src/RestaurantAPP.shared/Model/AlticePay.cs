/*
 * Registers and removes payment cards through the backend's AlticePay endpoints and mirrors each
 * result in the local card store held by Manager. AddCard posts the card details. Only when the
 * server returns a non-empty JSON body with a token and last four digits does it build a
 * CreditCard and save it locally. Failures come back as an AlticePayNewCardResponse carrying code
 * -1 or the server's own code and message. DeleteCard asks the server to drop a card by its token
 * and removes the local copy only after a matching reply.
 */
using Newtonsoft.Json.Linq;
using RestaurantApp;
using System;
using System.Linq;
using System.Net;
using System.Text;


namespace RestaurantApp.Model
{
    /// <summary>
    /// Request body for card registration, serialized by AddCard.
    /// </summary>
    public class NewCard
    {
        public string number { get; set; }
        public string name { get; set; }
        public string vcode { get; set; }
        public string valdate { get; set; }
        public string mode { get; set; }
    }



    public static class AlticePay
    {
        public static AlticePayNewCardResponse AddCard(Manager manager, string number, string name, string vcode, int year, int month, long storeId, string cardDescription = "")
        {
            try
            {
                // The expiry date is not zero-padded, so month 7 and year 2026 give "7/2026".
                var newCard = new NewCard()
                {
                    mode = "USER",
                    name = name,
                    number = number,
                    vcode = vcode,
                    valdate = month + "/" + year
                };

                var content = new System.Net.Http.StringContent(Utils.Serialize<NewCard>(newCard), Encoding.UTF8, "application/json");

                var storeResult = manager.http.postRestResponse("api/client/AlticePayRegisterCard", content, false);

                if (!string.IsNullOrEmpty(storeResult))
                {
                    var objJsonStore = JObject.Parse(storeResult);
                    // CustomerId stores the server token that DeleteCard later sends back.
                    // ExpireDate is the first day of the month after the given one, so 7/2026
                    // gives 1 August 2026 and the card counts as valid through its whole last
                    // month.
                    CreditCard creditCard = new CreditCard()
                    {
                        StoreId = storeId,
                        Description = cardDescription,
                        CustomerId = objJsonStore["token"].ToString(),
                        SourceId = null,
                        ExpireDate = (new DateTime(year, month, 1)).AddMonths(1),
                        ShortCardNumber = objJsonStore["last4"].ToString()
                    };

                    manager.SaveCard(creditCard, null);
                    return new AlticePayNewCardResponse()
                    {
                        code = 0,
                        message = "OK"
                    };
                }                
            }
            catch (HTTPException httpEx)
            {
                // Only a 404 with a body is read as a structured error. If that body lacks a
                // numeric code, parsing throws, the inner catch swallows it and the method falls
                // through to "Unknown error".
                if (httpEx.Code == HttpStatusCode.NotFound && !string.IsNullOrEmpty(httpEx.MessageException))
                {
                    try
                    {
                        var objJsonStore = JObject.Parse(httpEx.MessageException);
                        return new AlticePayNewCardResponse()
                        {
                            code = int.Parse(objJsonStore["code"].ToString()),
                            message = objJsonStore["message"]?.ToString()
                        };
                    }catch { }
                }
            }
            catch (Exception ex)
            {
                return new AlticePayNewCardResponse()
                {
                    code = -1,
                    message = ex.Message
                };
            }

            // Reached on an empty server reply or on an HTTPException not handled above.
            return new AlticePayNewCardResponse()
            {
                code = -1,
                message = "Unknown error"
            };
        }

        public static bool DeleteCard(Manager manager, CreditCard card, long storeID)
        {
            try
            {
                if (card == null)
                {
                    return false;
                }

                var content = new System.Net.Http.StringContent("", Encoding.UTF8, "application/json");

                // The card token travels in the query string, and the body is empty.
                var response = manager.http.postRestResponse("api/client/AlticePayDeleteCard?alticePayCardToken=" + card.CustomerId, content, false);

                // Success is judged only by whether the reply text contains "0", and only then is
                // the local card removed.
                if (response.Contains("0"))
                {
                    manager.DeleteCard(card, storeID);
                    return true;
                }
            }
            catch
            {
            }


            // Reached when the reply does not match or when any exception was swallowed.
            return false;
        }
    }
}
