/*
 * Holds one client inbox message and talks to the server to list, archive and mark messages as
 * read. GetInboxMessages reads the "Data" array from the inbox endpoint through manager.http and
 * returns only unarchived messages, highest MessageID first. ArchiveMessage and MarkAsRead both
 * throw UserException when no user is logged in. Otherwise they change the local flag first and
 * then PUT a one-element JSON array with the MessageId. A failed PUT is swallowed, so the local
 * flag stays changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Net.Http;


namespace RestaurantApp.Model
{
    public class InboxMessage : GenericObject
    {
        public long MessageID { get; set; }
        public long? ClientID { get; set; }
        public long ApplicationID { get; set; }
        public string MessageSubject { get; set; }
        public string MessageText { get; set; }
        public bool ClientHasRead { get; set; }
        public string LinkPath { get; set; }
        public string LinkPathId { get; set; }
        public string LinkPathIcon { get; set; }
        public DateTime CreationDate { get; set; }
        private bool archived;
        /// <summary>
        /// Setting true also sets ClientHasRead, while setting false leaves ClientHasRead as it
        /// was.
        /// </summary>
        public bool Archived
        {
            get { return archived; }
            set
            {
                if (value == true)
                    ClientHasRead = true;
                archived = value;
            }
        }

        /// <summary>
        /// ArchivedServerUpdated becomes true only in ArchiveMessage, after its PUT returns without
        /// throwing.
        /// </summary>
        public bool ArchivedServerUpdated { get; set; }
        public bool HasReadServerUpdated { get; set; }


        static object locker = new object();
        public static List<InboxMessage> GetInboxMessages(Manager manager)
        {
            List<InboxMessage> messages = new List<InboxMessage>();
            InboxMessage template = new InboxMessage();
            if (!manager.UserLogged)
                return messages;

            string response;

            string url = "api/client/messages/inbox";
            try
            {
                response = manager.http.getRestResponse(url);

                JObject jsonResponse = JObject.Parse(response);
                // If "Data" is missing or not an array, jOSB is null and the next line throws; the
                // catch then returns the empty list.
                JArray jOSB = jsonResponse["Data"] as JArray;

                messages = Utils.Deserialize<List<InboxMessage>>(jOSB.ToString());

                return messages.Where(x => !x.Archived).OrderByDescending(x => x.MessageID).ToList();

            }
            catch (Exception ex)
            {

            }
            return messages;
        }

        public void ArchiveMessage(Manager manager)
        {
            // The doubled braces are string.Format escapes for literal braces, so MessageID 42
            // gives [{ "MessageId": 42}].
            string json = "[{{ \"MessageId\": {0}}}]";
            json = string.Format(json, MessageID);

            if (!manager.UserLogged)
                throw new UserException("User not found");

            // This writes the backing field directly, so the Archived setter's side effect of
            // setting ClientHasRead does not run here.
            this.archived = true;

            try
            {
                HttpContent content = new StringContent(json, System.Text.Encoding.UTF8, @"application/json");
                manager.http.putRestResponse("api/client/messages/archive", content, false);
                ArchivedServerUpdated = true;

                // Manager's InboxMessages is cleared only after the server accepted the archive.
                manager.InboxMessages = null;
            }
            catch (Exception ex)
            {
                // ignore error, try later
            }

        }

        public void MarkAsRead(Manager manager)
        {

            string json = "[{{ \"MessageId\": {0} }}]";

            if (!manager.UserLogged)
                throw new UserException("User not found");

            // This is set before the request, so it stays true even when the PUT fails.
            ClientHasRead = true;
            json = string.Format(json, MessageID);


            try
            {
            
                HttpContent content = new StringContent(json, System.Text.Encoding.UTF8, @"application/json");
                manager.http.putRestResponse("api/client/messages/MarkAsRead", content, false);

            }
            catch(Exception ex)
            {
                // ignore error, try later

            }
        }

    }
}
