using System;
using System.Net;

namespace RestaurantApp
{
    /// <summary>
    /// A non-success answer of the server: its status code and its body (JSON with ErrorCode / ErrorObject).
    /// </summary>
    public class HTTPException : Exception
    {
        public HttpStatusCode Code { get; private set; }

        public string MessageException { get; private set; }

        public HTTPException(HttpStatusCode code, string messageException) : base($"HTTP {(int)code} {code}: {messageException}")
        {
            Code = code;
            MessageException = messageException;
        }
    }
}
