// Stand-in for the cloud-phone service: the stream window's inputs and the PaaS phones' message
// channel (a WebSocket per phone that takes the commands and answers screenshots with an image URL).
using System.Net.WebSockets;
using System.Text.Json;

public static class StreamEndpoints
{
    public static void Map(WebApplication app, CloudState state)
    {
        app.MapPost("/api/stream/mount", (JsonElement b, HttpContext ctx) =>
        {
            var p = state.PhoneByAnyId(b.Long("id"));
            if (p == null) return CloudState.Fail("云机不存在");
            if (p.Platform != "paas") return CloudState.Fail("不是PaaS云机");
            if (p.Overdue) return CloudState.Fail("云机已过期");
            return CloudState.Ok(new { link = $"ws://{ctx.Request.Host}/ws/paas/{p.Id}" });
        });

        app.MapPost("/api/stream/input", (JsonElement b) =>
        {
            var p = state.PhoneByAnyId(b.Long("id"));
            if (p == null) return CloudState.Fail("云机不存在");
            if (b.Get("command") is not { } cmd) return CloudState.Fail("缺少指令");
            return state.Apply(p, cmd) is { } why ? CloudState.Fail(why) : CloudState.Ok();
        });

        app.Map("/ws/paas/{id}", async (HttpContext ctx, long id) =>
        {
            if (!ctx.WebSockets.IsWebSocketRequest || state.Phone(id) is not { Platform: "paas" } p)
            {
                ctx.Response.StatusCode = 400;
                return;
            }
            using var ws = await ctx.WebSockets.AcceptWebSocketAsync();
            await Channel(state, ws, p, $"http://{ctx.Request.Host}");
        });

        app.MapGet("/paas/shot/{id}/{n}.png", (long id, int n) =>
            state.Phone(id) is { } p && n >= 1 && n <= p.Shots ? Results.Bytes(CloudState.PreviewPng, "image/png") : Results.NotFound());
    }

    /// <summary>
    /// One message per command, applied in arrival order. "screenshot" is answered with
    /// {"type":"screenshot","code":0,"data":url} or {"code":1,"msg":why}; the other commands are
    /// answered only when refused, with {"type":..,"code":1,"msg":why}.
    /// </summary>
    static async Task Channel(CloudState s, WebSocket ws, Phone p, string host)
    {
        var buffer = new byte[64 * 1024];
        try
        {
            while (ws.State == WebSocketState.Open)
            {
                if (await CoreEndpoints.ReadJson(ws, buffer) is not { } cmd) break;
                if (cmd.ValueKind == JsonValueKind.Undefined) continue;
                var type = cmd.Str("type");
                object answer = null;
                if (type == "screenshot")
                {
                    string why;
                    int n = 0;
                    lock (s.Sync)
                    {
                        why = p.Overdue ? "云机已过期" : p.Status == 2 ? "云机已关机" : null;
                        if (why == null) n = ++p.Shots;
                    }
                    answer = why == null ? (object)new { type, code = 0, data = $"{host}/paas/shot/{p.Id}/{n}.png" } : new { type, code = 1, msg = why };
                }
                else if (s.Apply(p, cmd) is { } why)
                {
                    answer = new { type, code = 1, msg = why };
                }
                if (answer != null)
                    await ws.SendAsync(JsonSerializer.SerializeToUtf8Bytes(answer, CloudState.Web), WebSocketMessageType.Text, true, default);
            }
        }
        catch (WebSocketException) { }
    }
}
