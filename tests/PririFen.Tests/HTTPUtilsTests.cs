/*
 * Runs HTTPUtils against a local HttpListener that answers a single request with a fixed status
 * and body. One test checks that an error status surfaces as an HTTPException carrying the status
 * and the raw body. The other checks the headers sent for the key, the secret, the bearer token
 * set by Reset and a header added with AddHeader.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using RestaurantApp;
using Xunit;

namespace PririFen.Tests
{
    // How the API client talks to the server: the header contract and the server errors the payment flows read.
    public class HTTPUtilsTests
    {
        // Answers one request on a free port of 127.0.0.1 and records its headers.
        private sealed class OneShotServer : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            public string Address { get; }
            /// <summary>
            /// This stays null until the request arrives; the tests read it only after the client
            /// call has returned.
            /// </summary>
            public NameValueCollection Headers { get; private set; }

            public OneShotServer(int status, string body)
            {
                // Binding port 0 lets the system choose a free port, and stopping the probe
                // releases it for the HttpListener.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Address = $"http://127.0.0.1:{port}/";
                listener.Prefixes.Add(Address);
                listener.Start();
                // The server waits for one request in the background, records its headers, then
                // writes the body with the given status.
                Task.Run(async () =>
                {
                    var context = await listener.GetContextAsync();
                    Headers = context.Request.Headers;
                    var bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.StatusCode = status;
                    await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
                    context.Response.Close();
                });
            }

            public void Dispose()
            {
                // Closing the listener stops it and frees the prefix for other tests.
                listener.Close();
            }
        }

        [Fact]
        public void ServerErrorIsThrownWithItsStatusAndBody()
        {
            const string body = "{\"ErrorCode\":241,\"ErrorObject\":null}";
            using var server = new OneShotServer(400, body);
            var http = new HTTPUtils(server.Address, null, null, false, false, null, null);

            // A 400 reply makes postRestResponse throw instead of returning the body.
            var error = Assert.Throws<HTTPException>(() => http.postRestResponse("api/transaction/orderandpay", null, false));

            Assert.Equal(HttpStatusCode.BadRequest, error.Code);
            // MessageException holds the response body as received, so callers can parse the
            // ErrorCode themselves.
            Assert.Equal(body, error.MessageException);
        }

        [Fact]
        public void SendsKeySecretBearerTokenAndCustomHeaders()
        {
            using var server = new OneShotServer(200, "\"ok\"");
            var http = new HTTPUtils(server.Address, "PRIRIFEN-ANDROID", "pririfen-secret-2024", false, false, null, null);
            http.AddHeader("TokenApp", "PRIRIFEN-LOYALTY-APP");
            // Reset with a token is what makes the client send "Bearer user-token" as
            // Authorization.
            http.Reset("user-token");

            // The body comes back as raw text, quotes included, not deserialized.
            Assert.Equal("\"ok\"", http.getRestResponse("api/client"));
            Assert.Equal("PRIRIFEN-ANDROID", server.Headers["ApiKey"]);
            Assert.Equal("pririfen-secret-2024", server.Headers["ApiSecret"]);
            Assert.Equal("Bearer user-token", server.Headers["Authorization"]);
            Assert.Equal("PRIRIFEN-LOYALTY-APP", server.Headers["TokenApp"]);
        }
    }
}
