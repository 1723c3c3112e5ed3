// Stand-in for the WatsonWebsocket package (WatsonWsClient), which no registry here serves:
// the members the program calls, over System.Net.WebSockets.ClientWebSocket.
using System.Net.WebSockets;
using System.Text;

namespace WatsonWebsocket
{
    /// <summary>
    /// Imitates the WatsonWebsocket client over ClientWebSocket. StartAsync connects, raises
    /// ServerConnected and starts a background loop. That loop gathers frames until EndOfMessage
    /// and raises MessageReceived with the whole message. Sends are serialized by a one-slot
    /// semaphore and report a failure as false. An interlocked flag lets ServerDisconnected fire at
    /// most once, whether the connect fails, the server closes or the loop ends.
    /// </summary>
    public class MessageReceivedEventArgs : EventArgs
    {
        public MessageReceivedEventArgs(byte[] data, WebSocketMessageType messageType)
        {
            Data = data;
            MessageType = messageType;
        }

        public byte[] Data { get; }

        public WebSocketMessageType MessageType { get; }
    }

    public class WatsonWsClient : IDisposable
    {
        private readonly Uri serverUri;
        private readonly ClientWebSocket socket = new();
        private readonly CancellationTokenSource cts = new();
        private readonly SemaphoreSlim sendLock = new(1, 1);
        private int disconnected;

        public WatsonWsClient(Uri uri)
        {
            serverUri = uri;
        }

        public event EventHandler<MessageReceivedEventArgs> MessageReceived;
        public event EventHandler ServerConnected;
        public event EventHandler ServerDisconnected;

        /// <summary>Kept for the package's API; no statistics are collected.</summary>
        public bool EnableStatistics { get; set; } = true;

        public bool Connected => socket.State == WebSocketState.Open;

        public void ConfigureOptions(Action<ClientWebSocketOptions> options) => options(socket.Options);

        /// <summary>Connects; a failed connection raises ServerDisconnected instead of throwing, as the package does.</summary>
        public async Task StartAsync()
        {
            try
            {
                await socket.ConnectAsync(serverUri, cts.Token).ConfigureAwait(false);
            }
            catch (Exception)
            {
                OnDisconnected();
                return;
            }
            ServerConnected?.Invoke(this, EventArgs.Empty);
            _ = Task.Run(ReceiveLoop);
        }

        public async Task<bool> SendAsync(string data, WebSocketMessageType msgType = WebSocketMessageType.Text, CancellationToken token = default)
        {
            await sendLock.WaitAsync(token).ConfigureAwait(false);
            try
            {
                await socket.SendAsync(Encoding.UTF8.GetBytes(data), msgType, true, token).ConfigureAwait(false);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                sendLock.Release();
            }
        }

        public void Stop() => StopAsync().GetAwaiter().GetResult();

        public async Task StopAsync()
        {
            try
            {
                if (Connected)
                    await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception)
            {
            }
            cts.Cancel();
        }

        public void Dispose()
        {
            cts.Cancel();
            socket.Dispose();
        }

        private async Task ReceiveLoop()
        {
            var buffer = new byte[64 * 1024];
            try
            {
                while (!cts.IsCancellationRequested)
                {
                    using var ms = new MemoryStream();
                    WebSocketReceiveResult result;
                    do
                    {
                        result = await socket.ReceiveAsync(buffer, cts.Token).ConfigureAwait(false);
                        ms.Write(buffer, 0, result.Count);
                    } while (!result.EndOfMessage);

                    if (result.MessageType == WebSocketMessageType.Close) break;
                    MessageReceived?.Invoke(this, new MessageReceivedEventArgs(ms.ToArray(), result.MessageType));
                }
            }
            catch (Exception)
            {
            }
            OnDisconnected();
        }

        private void OnDisconnected()
        {
            if (Interlocked.Exchange(ref disconnected, 1) == 0)
                ServerDisconnected?.Invoke(this, EventArgs.Empty);
        }
    }
}
