/*
 * Wraps one WebSocket link per PaaS phone. CreateAsync fetches the link from the service,
 * connects, and starts a background receive loop. Each control method serialises an anonymous
 * object with a type field to JSON and sends it as a single text frame. A one-slot semaphore
 * queues concurrent sends, because ClientWebSocket allows one send at a time. Dispose cancels the
 * shared token, which ends pending sends and the loop, and then disposes the socket.
 */
using System.IO;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Serilog;

namespace ZalveLix.SDK.MessageChannels;

/// <summary>
/// The message channel of a PaaS phone: every call goes as one JSON message over the WebSocket link
/// that GetCloudPhoneMount hands out; the only answer read back is the screenshot's.
/// </summary>
public class MediaStreamClient : IDisposable
{
    private readonly ClientWebSocket socket = new();
    private readonly SemaphoreSlim sendLock = new(1, 1);
    private readonly CancellationTokenSource cts = new();

    public CloudPhoneModel Phone { get; }

    /// <summary>
    /// Screenshot answer: code 0 with the image URL, otherwise the error code and message.
    /// </summary>
    public Action<int, string> ScreenShotStatus { get; set; }

    /// <summary>
    /// Private: callers only get instances from CreateAsync, which returns one only after
    /// ConnectAsync has succeeded.
    /// </summary>
    private MediaStreamClient(CloudPhoneModel phone)
    {
        Phone = phone;
    }

    /// <summary>
    /// Null for a non-PaaS phone, or when the link cannot be had or opened.
    /// </summary>
    public static async Task<MediaStreamClient> CreateAsync(CloudPhoneModel phone)
    {
        if (phone == null || !phone.IsPaaS)
            return null;

        var client = new MediaStreamClient(phone);
        try
        {
            var resp = await VLogic.GetCloudPhoneMount(phone.id);
            // A failed answer or a missing data.link gives null, which is handled below like a
            // blank link.
            var link = resp?.IsSuccess == true ? resp.As<string>("data.link") : null;
            if (string.IsNullOrWhiteSpace(link))
            {
                Log.Warning("MediaStreamClient no link for {Id}: {Msg}", phone.id, resp?.msg);
                // Disposed even though it never connected, so that its token source and socket are
                // released.
                client.Dispose();
                return null;
            }

            await client.socket.ConnectAsync(new Uri(link), CancellationToken.None);
            // Not awaited: the loop runs until the socket closes or Dispose cancels it, and it
            // logs its own errors.
            _ = client.ReceiveLoop();
            return client;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "MediaStreamClient.CreateAsync {Id}", phone.id);
            client.Dispose();
            return null;
        }
    }

    public Task SendClipBoardForControl(string text) => Send(new { type = "clipboard", text });

    public Task SendTextForControl(string text) => Send(new { type = "text", text });

    public Task SendToClipboardAndExecutePaste(string text) => Send(new { type = "paste", text });

    public Task AppUninstall(string packageName) => Send(new { type = "appUninstall", packageName });

    public Task AppStart(string packageName) => Send(new { type = "appStart", packageName });

    public Task AppStop(string packageName) => Send(new { type = "appStop", packageName });

    public Task SendKeyGroupControl(int keyCode) => Send(new { type = "key", keyCode });

    public Task SendMultiTouchGroupControl(int action, int x, int y, int w, int h, int id) =>
        Send(new { type = "touch", action, x, y, w, h, id });

    public Task OpenNativeInputMethodGroupControl() => Send(new { type = "imeOpen" });

    public Task CloseNativeInputMethodGroupControl() => Send(new { type = "imeClose" });

    /// <summary>
    /// The answer arrives later through ScreenShotStatus.
    /// </summary>
    public Task ScreenShot() => Send(new { type = "screenshot" });

    /// <summary>
    /// Saves the image under the temp "cutscreen" folder and returns its path, or null on failure.
    /// </summary>
    public async Task<string> DownloadFile(string url)
    {
        try
        {
            var folder = Path.Combine(Path.GetTempPath(), "cutscreen");
            Directory.CreateDirectory(folder);
            var ext = Path.GetExtension(new Uri(url).LocalPath);
            // The millisecond timestamp keeps one phone's captures apart. A URL path without an
            // extension, such as /img/abc, is saved with .png.
            var file = Path.Combine(folder, $"{Phone.id}_{DateTime.Now:yyyyMMddHHmmssfff}{(string.IsNullOrEmpty(ext) ? ".png" : ext)}");
            using var http = new HttpClient();
            // Any download or write failure goes to the catch, and the method returns null.
            await File.WriteAllBytesAsync(file, await http.GetByteArrayAsync(url));
            return file;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "MediaStreamClient.DownloadFile {Url}", url);
            return null;
        }
    }

    private async Task Send(object message)
    {
        // Serialised before the lock is taken, so waiting callers do not hold up the encoding.
        var bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(message));
        await sendLock.WaitAsync();
        try
        {
            // A socket that is closed or never opened drops the message with a warning instead of
            // throwing, so callers see the task complete normally.
            if (socket.State == WebSocketState.Open)
                await socket.SendAsync(bytes, WebSocketMessageType.Text, true, cts.Token);
            else
                Log.Warning("MediaStreamClient {Id} not open, dropped {Message}", Phone.id, Encoding.UTF8.GetString(bytes));
        }
        catch (Exception ex)
        {
            // Send failures are logged and swallowed, including the cancellation caused by
            // Dispose.
            Log.Error(ex, "MediaStreamClient.Send {Id}", Phone.id);
        }
        finally
        {
            sendLock.Release();
        }
    }

    private async Task ReceiveLoop()
    {
        // A message longer than 8192 bytes arrives over several reads, which are joined in ms
        // until EndOfMessage.
        var buffer = new byte[8192];
        using var ms = new MemoryStream();
        try
        {
            while (socket.State == WebSocketState.Open)
            {
                var r = await socket.ReceiveAsync(buffer, cts.Token);
                if (r.MessageType == WebSocketMessageType.Close)
                    break;
                ms.Write(buffer, 0, r.Count);
                if (!r.EndOfMessage)
                    continue;
                var json = Encoding.UTF8.GetString(ms.ToArray());
                // Resets the stream for the next message; ToArray has already copied the bytes.
                ms.SetLength(0);
                // Only screenshot messages are reported. A missing code becomes -1, and the text
                // is data, or msg when data is absent. Text that is not valid JSON throws, which
                // ends the loop.
                if (JsonNode.Parse(json) is JsonObject o && (string)o["type"] == "screenshot")
                    ScreenShotStatus?.Invoke((int?)o["code"] ?? -1, (string)o["data"] ?? (string)o["msg"]);
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Cancellation from Dispose ends the loop silently; any other exception is logged and
            // also ends it.
            Log.Error(ex, "MediaStreamClient.ReceiveLoop {Id}", Phone.id);
        }
    }

    public void Dispose()
    {
        // Cancels first so that pending SendAsync and ReceiveAsync calls stop before the socket is
        // disposed.
        cts.Cancel();
        socket.Dispose();
    }
}
