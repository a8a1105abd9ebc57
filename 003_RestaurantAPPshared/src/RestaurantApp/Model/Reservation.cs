/*
 * Reservation model plus the calls that check, create, list and cancel reservations through the
 * reservation API. Creating a reservation runs Validate first: local user and opening-hour checks,
 * then a server-side validation post, and only an OK result leads to the Add post. Request bodies
 * are built as JSON strings, with name and notes escaped by JsonText. HTTP failures are mapped to
 * ReservationResult codes, null or false rather than rethrown. Listing and cancelling throw
 * UserException when manager._user is null.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RestaurantApp.Model
{
    public class Reservation : GenericObject
    {
        /// <summary>
        /// The numeric values correspond to ReservationStatusId as sent by the server, and the
        /// Status property casts to this enum.
        /// </summary>
        public enum ReservationStatus
        {
            Pending = 1,
            Confirmed = 2,
            CanceledByStore = 3,
            CanceledByStoreByClient = 5,
            Archived = 6
        }

        /// <summary>
        /// Outcome returned by Validate and NewReservation, with HTTP and validation failures
        /// mapped to these codes.
        /// </summary>
        public enum ReservationResult
        {
            OK = 1,
            ErrorStoreBusinessHour = 2,
            ErrorStoreAllowReservations = 3,
            ErrorUnknown = 4,
            ErrorUser = 5
        }

        public long ReservationId { get; set; }
        public long StoreId { get; set; }
        public long ClientId { get; set; }
        public long ReservationStatusId { get; set; }
        public string ReservationDate { get; set; }
        public string Name { get; set; }
        public string Seat { get; set; }
        public string Notes { get; set; }
        public string Phone { get; set; }
        public string StoreName { get; set; }
        public int People { get; set; }
        public bool HasTransactions { get; set; }
        public string StoreEntityImageUrl { get; set; }
        public string CancelationReason { get; set; }

        /// <summary>
        /// Parses ReservationDate on every read and throws if it is null or not a date string.
        /// </summary>
        public DateTime Reservation_Date { get { return DateTime.Parse(ReservationDate); } }
        /// <summary>
        /// The cast does not check the value, so an id with no matching member gives an unnamed
        /// enum value rather than an exception.
        /// </summary>
        public ReservationStatus Status { get { return (ReservationStatus)(int)ReservationStatusId; } }

        /// <summary>
        /// The checks run from cheapest to most costly: missing user, then the store's local
        /// opening check, then the network validation.
        /// </summary>
        public static ReservationResult Validate(Manager manager, StoreObject Store, string Name, DateTime Date, short People, string Notes)
        {
            if (manager._user == null)
            {
                return ReservationResult.ErrorUser;
            }
            if (!Store.isOpenOnDate(Date))
            {
                return ReservationResult.ErrorStoreBusinessHour;
            }
            // Any non-OK server result, including ErrorStoreAllowReservations, is reported as
            // ErrorStoreBusinessHour.
            if (ValidateReservation(manager, Store, Name, Date, People, Notes) != ReservationResult.OK)
            {
                return ReservationResult.ErrorStoreBusinessHour;
            }
            return ReservationResult.OK;
        }

        internal static ReservationResult NewReservation(Manager manager, StoreObject Store, string Name, DateTime Date, short People, string Notes,
            string jsonRequest, bool processPayment, out long transactionID, out string callback, out long currentPaymentId, string phone, out string response)
        {
            string query = "";
            var validationResult = Validate(manager, Store, Name, Date, People, Notes);
            // The out values get defaults before validation so that every return path leaves them
            // assigned. No later line here changes transactionID, currentPaymentId or callback.
            transactionID = 0;
            currentPaymentId = 0;
            callback = "";
            response = null;

            if (validationResult != ReservationResult.OK)
            {
                return validationResult;
            }
            try
            {
                UserProfile profile = manager.GetUserProfile();
                // A null phone falls back to the profile's number, and phone is written into the
                // body without JsonText.
                if (phone == null) phone = profile.PhoneNumber;

                query += "{";
                query = query + "\"StoreId\": " + Store.store.StoreID + ",";
                query = query + "\"Name\": \"" + JsonText(Name) + "\",";
                query = query + "\"Date\": \"" + Date.ToString("yyyy-MM-ddTHH:mm:ss") + "\",";
                query = query + "\"People\": " + People + ",";
                query = query + "\"Notes\": \"" + JsonText(Notes) + "\",";
                query = query + "\"Phone\": \"" + phone + "\",";                
                // jsonRequest is inserted as raw JSON under TransactionOrder, so it must already
                // be a valid JSON value. ProcessPayment is sent only together with it.
                if (jsonRequest != null)
                {
                    query += "\"TransactionOrder\":";
                    query += jsonRequest;
                    query += ",";
                    if (processPayment)
                    {
                        query += "\"ProcessPayment\": \"true\"";
                    }
                }
                query += "}";

                System.Net.Http.HttpContent content = new System.Net.Http.StringContent(query,
                                                                                    System.Text.Encoding.UTF8, "application/json");
                response = manager.http.postRestResponse("api/reservation/Add", content);

                // Only the reply's TransactionResponse object is handed back through response. If
                // it is missing or not an object, the exception goes to the general catch, which
                // returns ErrorUnknown after the Add post has already been sent.
                JObject stuff = JObject.Parse(response);
                response = ((JObject)stuff["TransactionResponse"]).ToString(); 

                return ReservationResult.OK;

            }
            catch (HTTPException ex)
            {
                // A bad-request status is reported as ErrorStoreAllowReservations, and any other
                // HTTP status falls through to ErrorUnknown below.
                if (ex.Code == HttpStatusCode.BadRequest)
                {
                    return ReservationResult.ErrorStoreAllowReservations;
                }
            }
            catch
            {
                return ReservationResult.ErrorUnknown;
            }
            return ReservationResult.ErrorUnknown;
        }

        public static ReservationResult NewReservation(Manager manager, StoreObject store, string name, DateTime date, short people, string notes, string phone = null)
        {
            long transactionID;
            long currentPaymentId;
            string callback, response;
            // No transaction order and no payment are sent, and the out values are discarded.
            return NewReservation(manager, store, name, date, people, notes,  null, false, out transactionID, out callback, out currentPaymentId, phone, out response);
        }

        public static List<Reservation> GetReservations(Manager manager, long? reservationId = null, DateTime? sinceDate = null)
        {
            if (manager._user == null)
            {
                throw new UserException("User not found");

            }
            string url = "api/reservation";

            // reservationId (when positive) and sinceDate are exclusive filters, and the id takes
            // precedence. A negative id together with a sinceDate adds neither filter, because
            // reservationId ?? 0 is then not 0.
            if (reservationId != null && reservationId > 0)
                url = url + "?reservationId=" + reservationId;

            if (sinceDate != null && (reservationId ?? 0) == 0)
                url = url + "?since=" + ((DateTime)sinceDate).ToString("s");

            var list = new List<Reservation>();
                try
            {
                // Any request or deserialization failure returns null rather than an empty list,
                // so callers must tell the two apart.
                list = Utils.Deserialize<List<Reservation>>(manager.http.getRestResponse(url));
            }
            catch (Exception ex)
            { return null; }
            return list;
        }

        public static bool CancelReservation(Manager manager, long reservationId)
        {
            if (manager._user == null)
            {
                throw new UserException("User not found");

            }

            string url = string.Format("api/reservation/cancel?reservationId={0}", reservationId);

            try
            {
                // Cancelling is a PUT with no body, and any exception returns false.
                manager.http.putRestResponse(url, null);
            }
            catch (Exception ex)
            { return false; }

            return true;
        }

        internal static ReservationResult ValidateReservation(Manager manager, StoreObject Store, string Name, DateTime Date, short People, string Notes)
        {

            string query = "";
            try
            {
                // The profile is fetched before the body is built, and if that call throws, the
                // result is ErrorUnknown.
                UserProfile profile = manager.GetUserProfile();
                query += "{";
                query = query + "\"StoreId\": " + Store.store.StoreID + ",";
                query = query + "\"Name\": \"" + JsonText(Name) + "\",";
                query = query + "\"Date\": \"" + Date.ToString("yyyy-MM-ddTHH:mm:ss") + "\",";
                query = query + "\"People\": " + People + ",";
                // Same fields as the Add body, without Phone or transaction data. A post that does
                // not throw counts as OK, and the reply is not read.
                query = query + "\"Notes\": \"" + JsonText(Notes) + "\"";
                query += "}";

                System.Net.Http.HttpContent content = new System.Net.Http.StringContent(query,
                                                                                    System.Text.Encoding.UTF8, "application/json");
                manager.http.postRestResponse("api/reservation/Validate", content);
                return ReservationResult.OK;

            }
            catch (HTTPException ex)
            {
                if (ex.Code == HttpStatusCode.BadRequest)
                {
                    return ReservationResult.ErrorStoreAllowReservations;
                }

            }
            catch
            {
                return ReservationResult.ErrorUnknown;
            }
            return ReservationResult.ErrorUnknown;
        }

        private static string JsonText(string value)
        {
            // Same escaping as in Rating: the quoted literal from JsonConvert.ToString minus its
            // outer quotes, with null sent as an empty string.
            string quoted = JsonConvert.ToString(value ?? "");
            return quoted.Substring(1, quoted.Length - 2);
        }

    }
}
