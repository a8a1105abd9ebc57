/*
 * Runs a mobile phone payment against a REST endpoint and reports the outcome through the
 * PaymentCompleted event. The constructor fixes the document data and timestamps, and GetPostData
 * turns them into form fields. sendMBWAYPayment posts those fields, stores the returned document
 * id in MPSDocumentId, then asks for confirmation with that id. GetPaymentConfirmation sets
 * PaymentStatus from the reply and raises the event, and any exception along the way sets NOK and
 * raises it as well. A reply is acted on only when it begins with a newline followed by "get";
 * those four characters are stripped before the JSON is parsed.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json.Linq;

namespace RestaurantApp
{
    public class MobilePayment
    {
        /// <summary>
        /// Raised with a null sender after PaymentStatus is set, so handlers read the outcome from
        /// this object's PaymentStatus.
        /// </summary>
        public event EventHandler PaymentCompleted;

        protected int currencyID;
        /// <summary>
        /// Both stamps are taken once in the constructor, so every request from one instance sends
        /// the same times.
        /// </summary>
        protected DateTime transactionTimeStamp;
        protected DateTime documentTimeStamp;
        private string localStoreID;
        private long localDocumentID;
        private decimal documentTotal;
        private string documentType;
        private string payMethodCode;
        private int lcount;
        private string status;
        private HTTPUtils http;
        /// <summary>
        /// Document id returned by the payment request. It is sent back when asking for
        /// confirmation.
        /// </summary>
        private long MPSDocumentId;

        public enum PaymentStatusEnum
        {
            OK = 1,
            NOK = 2
        }

        public PaymentStatusEnum PaymentStatus { get; private set; }

        private static string baseAddress = "https://pp.mps.example/";

        public MobilePayment(string localStoreID, long localDocumentID, decimal documentTotal, string documentType, string payMethodCode, int lcount, string status)
        {
            http = new HTTPUtils(MobilePayment.baseAddress, null, null, false, false, null, null);
            transactionTimeStamp = DateTime.Now;
            documentTimeStamp = DateTime.Now;

            // The currency id is fixed to 1 for every instance.
            this.currencyID = 1;
            this.localStoreID = localStoreID;
            this.localDocumentID = localDocumentID;
            this.documentTotal = documentTotal;
            this.documentType = documentType;
            this.payMethodCode = payMethodCode;
            this.lcount = lcount;
            this.status = status;
        }

        /// <summary>
        /// Builds the form fields shared by requests. Callers add method-specific fields to the
        /// returned list.
        /// </summary>
        public List<KeyValuePair<string, string>> GetPostData(string method)
        {
            // documentTotal swaps a comma for a dot, so a culture that writes 12,50 still sends
            // 12.50.
            return new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("method", method),
                new KeyValuePair<string, string>("backURL", "pt.elrilor.restaurantapp"),
                new KeyValuePair<string, string>("payment_notification_url", "13"),
                new KeyValuePair<string, string>("localStoreID", this.localStoreID),
                new KeyValuePair<string, string>("localDocumentID", this.localDocumentID.ToString()),
                new KeyValuePair<string, string>("documentTotal", this.documentTotal.ToString().Replace(',', '.')),
                new KeyValuePair<string, string>("documentType", this.documentType),
                new KeyValuePair<string, string>("payMethodCode", this.payMethodCode),
                new KeyValuePair<string, string>("lcount", this.lcount.ToString()),
                new KeyValuePair<string, string>("status", this.status),
                new KeyValuePair<string, string>("currencyID", this.currencyID.ToString()),
                new KeyValuePair<string, string>("transactionTimeStamp", this.transactionTimeStamp.ToString("yyyy-MM-dd:THH:mm:ss")),
                new KeyValuePair<string, string>("documentTimeStamp", this.documentTimeStamp.ToString("yyyy-MM-dd:THH:mm:ss"))
            };
        }

        public string GetSEQRPaymentURL()
        {
            return string.Empty;
        }

        public void sendMBWAYPayment(string phoneNumber)
        {
            string result = null;
            // The request carries the common fields plus the phone number under the key "$phone".
            var postData = GetPostData("sendPaymentMBWAY");
            postData.Add(new KeyValuePair<string, string>("$phone", phoneNumber));
            var newContent = new FormUrlEncodedContent(postData);
            var request = "RestServer/index.php";

            try
            {
                result = http.postRestResponse(request, newContent, false);
                // Only a reply starting with \nget is handled, and Substring(4) drops those four
                // characters to leave the JSON. Any other reply returns without setting
                // PaymentStatus or raising the event.
                if (result.StartsWith("\nget"))
                {
                    result = result.Substring(4);

                    var json = JObject.Parse(result);
                    // A missing or non-numeric documentId throws here, and the catch reports it as
                    // NOK.
                    this.MPSDocumentId = (long)json["documentId"];
                    // postRestResponse returns the reply directly, so confirmation and the event
                    // both happen inside this call.
                    this.GetPaymentConfirmation("getPaymentConfirmationMBWAY");
                }
            }
            catch (Exception)
            {
                // Every failure, including a network or parse error, ends as NOK with the event
                // raised.
                PaymentStatus = PaymentStatusEnum.NOK;
                OnPaymentCompleted(EventArgs.Empty);
            }
        }


        /// <summary>
        /// Sends whatever MPSDocumentId currently holds; within this class only sendMBWAYPayment
        /// assigns it.
        /// </summary>
        public void GetSEQRPaymentConfirmation()
        {
            this.GetPaymentConfirmation("getSEQRPaymentConfirmation");
        }


        /// <summary>
        /// Posts only the method name and the stored document id. It then casts the reply's
        /// "result" field to PaymentStatus, where 1 is OK and 2 is NOK.
        /// </summary>
        private void GetPaymentConfirmation(string method)
        {
            string result = null;

            var postData = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("method", method),
                new KeyValuePair<string, string>("documentId", this.MPSDocumentId.ToString())
            };
            var newContent = new FormUrlEncodedContent(postData);
            var request = "RestServer/index.php";

            try
            {
                result = http.postRestResponse(request, newContent, false);
                if (result.StartsWith("\nget"))
                {
                    result = result.Substring(4);

                    var json = JObject.Parse(result);
                    int code = 2;
                    // A missing "result" key makes ToString run on null, and the catch reports
                    // that as NOK.
                    int.TryParse(json["result"].ToString(), out code);
                    PaymentStatus = (PaymentStatusEnum)code;
                    OnPaymentCompleted(EventArgs.Empty);
                }
            }
            catch (Exception)
            {
                PaymentStatus = PaymentStatusEnum.NOK;
                OnPaymentCompleted(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Invokes the event only when it has subscribers, always passing a null sender.
        /// </summary>
        internal void OnPaymentCompleted(EventArgs eventArgs)
        {
            if (PaymentCompleted != null)
                PaymentCompleted(null, eventArgs);
        }
    }
}
