/*
 * Keeps a notification WebSocket open in the background and turns its text messages into three
 * static events. Start cancels any earlier loop and launches Run with a fresh token. Run connects,
 * gathers frames into whole messages and hands each one to Dispatch. After a disconnect or an
 * error it waits 5 seconds and reconnects. Stop cancels the token, which ends a pending connect,
 * receive or wait.
 */
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using Serilog;

namespace ZalveLix.Business;

/// <summary>
/// The service's notification socket (ws(s)://BaseUrl/ws/notify), reconnecting every 5 s while
/// started. Messages: {"type":"businessStatus","data":{"id":long,"operateStatus":int,"businessStatus":int}}
/// (operateStatus 2 reboot/reset running with businessStatus 8/9, -1 device change with 11/12,
/// 1 power on/off started, 0 finished), {"type":"allData","data":[CloudPhoneModel,...]} after an
/// operation ends or phones are added, {"type":"notice","data":"text"}. Events fire on a
/// background thread.
/// </summary>
public static class NotifyClient
{
    public static event Action<long, int, int> BusinessStatusChanged;
    public static event Action<List<CloudPhoneModel>> AllDataReceived;
    public static event Action<string> NoticeReceived;

    public static bool IsConnected { get; private set; }

    static CancellationTokenSource cts;

    public static void Start()
    {
        // Stopping first means that a repeated Start replaces the running loop instead of adding a
        // second socket.
        Stop();
        cts = new CancellationTokenSource();
        // Run is not awaited. Its own catches keep the discarded task from faulting.
        _ = Run(cts.Token);
    }

    public static void Stop()
    {
        cts?.Cancel();
        cts = null;
        IsConnected = false;
    }

    static async Task Run(CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            try
            {
                using var ws = new ClientWebSocket();
                // The header is read on every connect, so a token set after Start takes effect on
                // the next reconnect.
                if (!string.IsNullOrEmpty(V.AuthorizationHeader)) ws.Options.SetRequestHeader("Authorization", V.AuthorizationHeader);
                var uri = new UriBuilder(Http.Resolve(ApiUri.NotifySocket));
                uri.Scheme = uri.Scheme == "https" ? "wss" : "ws";
                await ws.ConnectAsync(uri.Uri, token);
                IsConnected = true;
                // One message can span several frames, which accumulate until EndOfMessage. For
                // example, a 150 KB allData list takes at least three 64 KB reads before it is
                // parsed.
                var buffer = new byte[64 * 1024];
                using var message = new MemoryStream();
                while (ws.State == WebSocketState.Open)
                {
                    var r = await ws.ReceiveAsync(buffer, token);
                    if (r.MessageType == WebSocketMessageType.Close) break;
                    message.Write(buffer, 0, r.Count);
                    if (!r.EndOfMessage) continue;
                    Dispatch(Encoding.UTF8.GetString(message.ToArray()));
                    // Resetting the length reuses the stream for the next message.
                    message.SetLength(0);
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                Log.Warning(ex, "NotifyClient");
            }
            IsConnected = false;
            try { await Task.Delay(5000, token); } catch (OperationCanceledException) { }
        }
    }

    static void Dispatch(string json)
    {
        try
        {
            // A message without type or data throws from GetProperty and is only logged. An
            // unknown type is ignored.
            var root = JsonDocument.Parse(json).RootElement;
            var data = root.GetProperty("data");
            switch (root.GetProperty("type").GetString())
            {
                case "businessStatus":
                    BusinessStatusChanged?.Invoke(data.GetProperty("id").GetInt64(), data.GetProperty("operateStatus").GetInt32(), data.GetProperty("businessStatus").GetInt32());
                    break;
                case "allData":
                    AllDataReceived?.Invoke(data.Deserialize<List<CloudPhoneModel>>(ApiResult.Options));
                    break;
                case "notice":
                    NoticeReceived?.Invoke(data.GetString());
                    break;
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "NotifyClient message {Json}", json);
        }
    }
}
