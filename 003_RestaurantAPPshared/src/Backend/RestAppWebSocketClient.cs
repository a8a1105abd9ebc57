/*
 * Keeps one WebSocket connection to a fixed server, passes each complete text message to
 * OnMessage, and tries to reconnect after a failure. ConnectAsync opens the socket and starts the
 * ReceiveDataAsync loop. Connect errors, receive errors and a close frame from the server all go
 * through HandleSocketErrorAsync to ReconnectAsync, which swaps in a fresh ClientWebSocket and
 * connects again. _isReconnecting, guarded by _reconnectLock, lets only one reconnect run at a
 * time. _isClosed, set while CloseAsync runs, stops the loop and blocks reconnects during
 * shutdown.
 */
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace RestaurantApp
{
    public class RestAppWebSocketClient
    {
        /// <summary>
        /// Replaced rather than reused after a reconnect or close, because a ClientWebSocket
        /// instance can be connected only once.
        /// </summary>
        private ClientWebSocket _webSocket;
        private readonly Uri _serverUri;
        private readonly object _reconnectLock = new object();
        private bool _isReconnecting;
        private bool _isClosed;

        public event Action<string> OnMessage;

        public RestAppWebSocketClient(Uri serverUri)
        {
            _webSocket = new ClientWebSocket();
            _serverUri = serverUri;
        }

        public bool IsConnected => _webSocket?.State == WebSocketState.Open;

        public async Task ConnectAsync()
        {
            // Skips the call while a connection is already open or in progress.
            if (_webSocket.State == WebSocketState.Open || _webSocket.State == WebSocketState.Connecting)
                return;
            try
            {
                await _webSocket.ConnectAsync(_serverUri, CancellationToken.None);
                // Not awaited: the receive loop runs on its own and this method returns once
                // connected.
                ReceiveDataAsync();
                Console.WriteLine("Connected to the WebSocket server.");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Connection failed: {ex.Message}");
                await HandleSocketErrorAsync();
            }
        }

        public async Task HandleSocketErrorAsync()
        {
            if (_webSocket.State != WebSocketState.Open && !_isClosed)
                await ReconnectAsync();
        }

        private async Task ReconnectAsync()
        {
            lock (_reconnectLock)
            {
                // Returns at once if a reconnect is already running or a close is in progress. The
                // flag stays set until the finally block, so when the inner ConnectAsync fails it
                // reaches this check and returns. Each failure therefore gets one attempt, not a
                // retry loop.
                if (_isReconnecting || _isClosed)
                    return;
                _isReconnecting = true;
            }

            try
            {
                _webSocket.Dispose();
                _webSocket = new ClientWebSocket();
                await ConnectAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Reconnection failed: {ex.Message}");
            }
            finally
            {
                lock (_reconnectLock)
                {
                    _isReconnecting = false;
                }
            }
        }

        /// <summary>
        /// Reads frames into a 1024-byte buffer and appends them to messageStream until
        /// EndOfMessage. For example, a 2500-byte message arrives as 1024, 1024 and 452 bytes and
        /// is decoded once as UTF-8, after which the stream is cleared.
        /// </summary>
        public async void ReceiveDataAsync()
        {
            byte[] buffer = new byte[1024];
            var messageStream = new MemoryStream();
            try
            {
                while (_webSocket.State == WebSocketState.Open && !_isClosed)
                {
                    var result = await _webSocket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    // A close frame from the server triggers a reconnect unless CloseAsync is
                    // running.
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        await HandleSocketErrorAsync();
                        break;
                    }
                    else
                    {
                        messageStream.Write(buffer, 0, result.Count);
                        if (!result.EndOfMessage)
                            continue;
                        string message = Encoding.UTF8.GetString(messageStream.ToArray());
                        messageStream.SetLength(0);
                        OnMessage?.Invoke(message);
                        Console.WriteLine($"Received data: {message}");
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"WebSocket receive error: {ex.Message}");
                await HandleSocketErrorAsync();
            }
        }

        /// <summary>
        /// Marks the client closed first, so the loop and any reconnect stop. It then closes a live
        /// socket and replaces it so ConnectAsync can be called again. _isClosed is reset at the
        /// end, so the instance can be reused.
        /// </summary>
        public async Task CloseAsync()
        {
            lock (_reconnectLock)
            {
                _isClosed = true;
            }
            try
            {
                if (_webSocket.State == WebSocketState.Open || _webSocket.State == WebSocketState.Connecting)
                    await _webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, "Closed by client", CancellationToken.None);

                _webSocket.Dispose();
                _webSocket = new ClientWebSocket();
                Console.WriteLine("WebSocket connection closed.");
            }
            finally
            {
                lock (_reconnectLock)
                {
                    _isClosed = false;
                }
            }
        }
    }
}
