/*
 * A REST client bound to one base address. Each verb wrapper goes through Send. Send adds the key,
 * secret, bearer token and custom headers to the request and returns the body on success. On a
 * non-success status it throws HTTPException and can log the body to a file. GET responses, and
 * POST or PUT responses when asked, are cached on disk when offline saving is on. A transport
 * failure then falls back to that cached copy. The synchronous wrappers block on Send, and the
 * static uploadAddress lets UploadPhoto reach the main API without an instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace RestaurantApp
{
    /// <summary>
    /// REST client over a base address: returns the response body as a string and throws HTTPException on a non-success status.
    /// Sends the API key and secret (headers ApiKey and ApiSecret), the bearer token and the custom headers on every request.
    /// </summary>
    public class HTTPUtils
    {
        /// <summary>
        /// Send builds the HttpMethod from these names with ToString, so each name must stay a
        /// valid HTTP verb.
        /// </summary>
        public enum HTTPMETHOD
        {
            GET,
            POST,
            PUT,
            DELETE
        }

        private const string LogFolder = "HTTP_LOGS";
        private const string OfflineFolder = "HTTP_OFFLINE";

        /// <summary>
        /// Base address of the main API, where UploadPhoto sends the images.
        /// </summary>
        private static string uploadAddress;

        private readonly HttpClient client;
        private readonly string baseAddress;
        private readonly string apiKey;
        private readonly string apiSecret;
        private readonly bool saveDataOffline;
        private readonly bool logHttpErrors;
        private readonly string offlineDataPath;
        private readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        private string bearerToken;

        /// <summary>
        /// Root folder of the HTTP error logs (kept in its HTTP_LOGS folder).
        /// </summary>
        public string LogPath { get; private set; }

        /// <summary>
        /// Uses a fixed 100-second timeout.
        /// </summary>
        public HTTPUtils(string baseAddress, string apiKey, string apiSecret, bool saveDataOffline, bool logHttpErrors, string logPath, string offlineDataPath)
            : this(baseAddress, apiKey, apiSecret, saveDataOffline, logHttpErrors, logPath, offlineDataPath, 100)
        {
            // Reads the normalised this.baseAddress, so uploadAddress always ends in "/".
            // UploadPhoto builds its own client with a null key, so it never changes this value.
            if (apiKey != null)
                uploadAddress = this.baseAddress;
        }

        private HTTPUtils(string baseAddress, string apiKey, string apiSecret, bool saveDataOffline, bool logHttpErrors, string logPath, string offlineDataPath, int timeOutInSecconds)
        {
            this.baseAddress = baseAddress.EndsWith("/") ? baseAddress : baseAddress + "/";
            this.apiKey = apiKey;
            this.apiSecret = apiSecret;
            this.saveDataOffline = saveDataOffline;
            this.logHttpErrors = logHttpErrors;
            this.offlineDataPath = offlineDataPath;
            LogPath = logPath;
            client = new HttpClient { BaseAddress = new Uri(this.baseAddress), Timeout = TimeSpan.FromSeconds(timeOutInSecconds) };
        }

        /// <summary>
        /// Adds (or replaces) a header sent on every request.
        /// </summary>
        public void AddHeader(string name, string value)
        {
            // The header dictionary is locked because Send, Clone and these methods may run on
            // different threads.
            lock (headers)
                headers[name] = value;
        }

        public void RemoveHeader(string name)
        {
            lock (headers)
                headers.Remove(name);
        }

        /// <summary>
        /// Sets the bearer token of the requests; null clears it.
        /// </summary>
        public void Reset(string bearerToken)
        {
            this.bearerToken = bearerToken;
        }

        /// <summary>
        /// Same client (address, credentials, token, headers) with another timeout.
        /// </summary>
        public HTTPUtils Clone(int timeOutInSecconds)
        {
            // The clone gets its own HttpClient and its own header dictionary. Later changes on
            // either side do not affect the other.
            var clone = new HTTPUtils(baseAddress, apiKey, apiSecret, saveDataOffline, logHttpErrors, LogPath, offlineDataPath, timeOutInSecconds);
            clone.bearerToken = bearerToken;
            lock (headers)
                foreach (var header in headers)
                    clone.headers[header.Key] = header.Value;
            return clone;
        }

        /// <summary>
        /// File where the last successful response of the path is kept for offline use.
        /// </summary>
        public string GetOfflineFilePath(string endPath)
        {
            // Hashing the base address together with the path turns any path into a 64-character
            // hex file name. The same path under different bases gets different files.
            using (var sha = SHA256.Create())
            {
                var name = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(baseAddress + endPath))).Replace("-", "");
                return Path.Combine(StorageUtils.StorageUtils.GetRootFolder(offlineDataPath), OfflineFolder, name + ".json");
            }
        }

        public string getRestResponse(string endPath)
        {
            // GET goes through restResponseAsync, which turns on offline saving and fallback for
            // GET.
            return restResponse(HTTPMETHOD.GET, endPath, null);
        }

        public string postRestResponse(string endPath, HttpContent content = null, bool saveOffline = false)
        {
            // The sync wrappers block with GetAwaiter().GetResult(), so failures surface as the
            // original exception rather than an AggregateException.
            return Send(HTTPMETHOD.POST, endPath, content, saveOffline).GetAwaiter().GetResult();
        }

        public string putRestResponse(string endPath, HttpContent content, bool saveOffline = false)
        {
            return Send(HTTPMETHOD.PUT, endPath, content, saveOffline).GetAwaiter().GetResult();
        }

        public string deleteRestResponse(string endPath)
        {
            // DELETE is never cached, because restResponseAsync only enables offline saving for
            // GET.
            return restResponse(HTTPMETHOD.DELETE, endPath, null);
        }

        public string restResponse(HTTPMETHOD method, string endPath, HttpContent content)
        {
            return restResponseAsync(method, endPath, content).GetAwaiter().GetResult();
        }

        public Task<string> restResponseAsync(HTTPMETHOD method, string endPath, HttpContent content)
        {
            return Send(method, endPath, content, method == HTTPMETHOD.GET);
        }

        public async Task<T> GetRestResponseAsync<T>(string endPath)
        {
            // ConfigureAwait(false) keeps the continuation off the caller's context.
            return JsonConvert.DeserializeObject<T>(await restResponseAsync(HTTPMETHOD.GET, endPath, null).ConfigureAwait(false));
        }

        /// <summary>
        /// Uploads a photo to the main API and returns its address.
        /// </summary>
        public static string UploadPhoto(byte[] photoBytes, long id)
        {
            using (var content = new MultipartFormDataContent())
            {
                // The file name joins the id with the current tick count. For id 7 it looks like
                // "7_<ticks>.jpg".
                content.Add(new ByteArrayContent(photoBytes), "file", id + "_" + DateTime.Now.Ticks + ".jpg");
                // The client carries no key, secret or token, and the server's reply is read as a
                // JSON string.
                return JsonConvert.DeserializeObject<string>(new HTTPUtils(uploadAddress, null, null, false, false, null, null).postRestResponse("api/image/upload?id=" + id, content));
            }
        }

        private async Task<string> Send(HTTPMETHOD method, string endPath, HttpContent content, bool saveOffline)
        {
            var request = new HttpRequestMessage(new HttpMethod(method.ToString()), endPath) { Content = content };
            if (apiKey != null)
                request.Headers.TryAddWithoutValidation("ApiKey", apiKey);
            if (apiSecret != null)
                request.Headers.TryAddWithoutValidation("ApiSecret", apiSecret);
            if (bearerToken != null)
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", bearerToken);
            // Custom headers with a null value are skipped.
            lock (headers)
                foreach (var header in headers)
                    if (header.Value != null)
                        request.Headers.TryAddWithoutValidation(header.Key, header.Value);

            HttpResponseMessage response;
            string body;
            try
            {
                // ConfigureAwait(false) keeps the continuations off the caller's context. The
                // blocking wrappers need this so that waiting on the UI thread does not deadlock.
                response = await client.SendAsync(request).ConfigureAwait(false);
                body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
            catch (Exception) when (saveOffline && saveDataOffline && File.Exists(GetOfflineFilePath(endPath)))
            {
                // This fallback covers only failures to send or read, such as a timeout or no
                // network. A non-success status still throws HTTPException below, even when a
                // cached copy exists.
                return File.ReadAllText(GetOfflineFilePath(endPath));
            }

            if (!response.IsSuccessStatusCode)
            {
                if (logHttpErrors)
                    StorageUtils.StorageUtils.WriteFileTextInFolder($"{DateTime.Now:o} {method} {baseAddress}{endPath} {(int)response.StatusCode}\n{body}\n", DateTime.Now.Ticks + ".log", LogFolder, LogPath);
                throw new HTTPException(response.StatusCode, body);
            }

            if (saveOffline && saveDataOffline)
            {
                var path = GetOfflineFilePath(endPath);
                // CreateDirectory does nothing if the folder exists, so the first cached response
                // creates HTTP_OFFLINE and later ones overwrite their file.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, body);
            }
            return body;
        }
    }
}
