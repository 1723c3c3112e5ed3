// Stand-in for the cloud-phone service: phone list, groups, device operations, multi-control,
// authorisations, activation codes, statistics, the RSA public key and the notification socket.
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

public static class CoreEndpoints
{
    public static void Map(WebApplication app, CloudState s)
    {
        app.MapPost("/api/phone/list", (JsonElement b) => CloudState.Ok(new { diskInfo = s.AllPhones() }));

        app.MapPost("/api/phone/info", (JsonElement b) =>
        {
            lock (s.Sync) return s.Phone(b.Long("id")) is { } p ? CloudState.Ok(s.Out(p)) : CloudState.Fail("云机不存在");
        });

        app.MapPost("/api/group/list", (JsonElement b) =>
        {
            lock (s.Sync) return CloudState.Ok(s.Groups.Select(g => new { g.Id, g.GroupName, count = s.Phones.Count(p => p.GroupId == g.Id) }).ToList());
        });

        app.MapPost("/api/group/move", (JsonElement b) =>
        {
            var groupId = b.Int("groupId");
            var ids = b.Longs("ids");
            lock (s.Sync)
            {
                if (s.Groups.All(g => g.Id != groupId)) return CloudState.Fail("分组不存在");
                var phones = ids.Select(s.Phone).ToList();
                if (ids.Count == 0 || phones.Contains(null)) return CloudState.Fail("云机不存在");
                phones.ForEach(p => p.GroupId = groupId);
            }
            return CloudState.Ok(msg: "移动成功");
        });

        app.MapPost("/api/group/delete", (JsonElement b) =>
        {
            var groupId = b.Int("groupId");
            lock (s.Sync)
            {
                var group = s.Groups.FirstOrDefault(g => g.Id == groupId);
                if (group == null) return CloudState.Fail("分组不存在");
                if (group == s.Groups[0]) return CloudState.Fail("默认分组不能删除");
                s.Groups.Remove(group);
                s.Phones.Where(p => p.GroupId == groupId).ToList().ForEach(p => p.GroupId = s.Groups[0].Id);
            }
            return CloudState.Ok(msg: "删除成功");
        });

        app.MapPost("/api/phone/statusCount", (JsonElement b) =>
        {
            lock (s.Sync)
            {
                var counts = new Dictionary<string, object>
                {
                    ["dueNumber"] = s.Phones.Count(p => p.AuthPhone == "0" && p.BillingType == 0 && (p.Expire - DateTime.Now).TotalDays <= 3),
                    ["maintenanceNumber"] = s.Phones.Count(p => p.ResourceStatus == 1),
                    ["faultNumber"] = s.Phones.Count(p => p.ResourceStatus == 2),
                };
                return CloudState.Ok(counts, root: counts);
            }
        });

        app.MapPost("/api/phone/reboot", (JsonElement b) => Operate(s, b, 2, 8, p => p.Status = 0, p => p.Status == 2 ? "云机已关机" : null));
        app.MapPost("/api/phone/reset", (JsonElement b) => Operate(s, b, 2, 9, p => { p.Status = 0; p.Clipboard = p.LastInput = null; }, null));
        app.MapPost("/api/phone/powerOn", (JsonElement b) => Operate(s, b, 1, 0, p => p.Status = 1, p => p.Status == 1 ? "云机已开机" : null));
        app.MapPost("/api/phone/powerOff", (JsonElement b) => Operate(s, b, 1, 0, p => p.Status = 2, p => p.Status == 2 ? "云机已关机" : null));

        app.MapPost("/api/phone/change", (JsonElement b) =>
        {
            lock (s.Sync)
            {
                var p = s.Phone(b.Long("id"));
                if (p == null) return CloudState.Fail("云机不存在");
                if (p.Overdue) return CloudState.Fail("云机已过期");
                if (p.BusinessStatus is not (0 or 12)) return CloudState.Fail("云机正在操作中");
                var resourceId = s.Phones.Max(x => x.ResourceId) + 1;
                s.Operate([p], -1, 11, x =>
                {
                    x.ResourceId = resourceId;
                    x.Sn = $"SN-{resourceId}";
                    x.ResourceStatus = 0;
                    x.Status = 0;
                });
            }
            return CloudState.Ok(msg: "更换成功");
        });

        app.MapPost("/api/phone/screenshot", (JsonElement b, HttpContext ctx) =>
        {
            lock (s.Sync)
            {
                var p = s.Phone(b.Long("id"));
                if (p == null) return CloudState.Fail("云机不存在");
                if (p.Overdue || p.Status == 2) return CloudState.Fail("云机不在运行");
                return CloudState.Ok(new { url = $"http://{ctx.Request.Host}/api/phone/screen/{p.Id}.png" });
            }
        });
        // Any phone id that is known gets the same fixed PNG, whatever the phone's state, unlike
        // the service, whose image is that phone's own screen.
        app.MapGet("/api/phone/screen/{id}.png", (long id) => s.Phone(id) == null ? Results.NotFound() : Results.Bytes(CloudState.PreviewPng, "image/png"));

        app.MapPost("/api/system/time", (JsonElement b) => CloudState.Ok((DateTimeOffset.Now + s.ClockOffset).ToUnixTimeMilliseconds()));

        app.MapPost("/api/multiControl/start", (JsonElement b, HttpContext ctx) =>
        {
            lock (s.Sync)
            {
                var phones = b.Longs("ids").Select(s.PhoneByAnyId).ToList();
                var master = s.PhoneByAnyId(b.Long("masterId"));
                if (phones.Count == 0 || phones.Contains(null)) return CloudState.Fail("云机不存在");
                var session = new ControlSession
                {
                    SessionId = Guid.NewGuid().ToString("N"),
                    PhoneIds = phones.Select(p => p.Id).ToList(),
                    PaasMasterId = (master ?? phones[0]).UserCardId,
                };
                // PaaS phones are reached through their message channel, so they get no link here.
                session.Links = phones.Where(p => p.Platform != "paas").Select(p => $"ws://{ctx.Request.Host}/ws/control/{session.SessionId}/{p.Id}").ToList();
                s.Sessions[session.SessionId] = session;
                return CloudState.Ok(new { session.SessionId, session.Links, session.PaasMasterId });
            }
        });

        app.MapPost("/api/multiControl/stop", async (JsonElement b) =>
        {
            if (!s.Sessions.TryRemove(b.Str("sessionId") ?? "", out var session)) return CloudState.Fail("会话不存在");
            foreach (var ws in session.Sockets.Keys)
            {
                try { await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "stopped", default); } catch { }
            }
            return CloudState.Ok(msg: "已停止");
        });

        app.MapPost("/api/multiControl/changeMaster", (JsonElement b) =>
        {
            if (!s.Sessions.TryGetValue(b.Str("sessionId") ?? "", out var session)) return CloudState.Fail("会话不存在");
            lock (s.Sync)
            {
                var p = s.PhoneByAnyId(b.Long("userCardId"));
                if (p == null || !session.PhoneIds.Contains(p.Id)) return CloudState.Fail("云机不在会话中");
                session.PaasMasterId = p.UserCardId;
            }
            return CloudState.Ok(new { session.SessionId, session.Links, session.PaasMasterId });
        });

        app.Map("/ws/control/{sessionId}/{phoneId}", async (HttpContext ctx, string sessionId, long phoneId) =>
        {
            if (!ctx.WebSockets.IsWebSocketRequest || !s.Sessions.TryGetValue(sessionId, out var session) || !session.PhoneIds.Contains(phoneId))
            {
                ctx.Response.StatusCode = 400;
                return;
            }
            using var ws = await ctx.WebSockets.AcceptWebSocketAsync();
            session.Sockets[ws] = phoneId;
            await Control(s, ws, phoneId);
            session.Sockets.TryRemove(ws, out _);
        });

        app.Map("/ws/notify", async (HttpContext ctx) =>
        {
            if (!ctx.WebSockets.IsWebSocketRequest)
            {
                ctx.Response.StatusCode = 400;
                return;
            }
            using var ws = await ctx.WebSockets.AcceptWebSocketAsync();
            await s.Listen(ws);
        });

        app.MapPost("/api/auth/records", (JsonElement b) =>
        {
            var type = b.Str("type") ?? "";
            var search = b.Str("search")?.Trim() ?? "";
            lock (s.Sync)
                return CloudState.Ok(s.AuthRecords.Where(r => (type == "" || r.AuthType.ToString() == type)
                    && (search == "" || r.PhoneName.Contains(search) || (r.SubUser ?? "").Contains(search))).ToList());
        });

        app.MapPost("/api/auth/detail", (JsonElement b) =>
        {
            lock (s.Sync) return s.AuthRecords.FirstOrDefault(r => r.Id == b.Long("id")) is { } r ? CloudState.Ok(r) : CloudState.Fail("授权记录不存在");
        });

        app.MapPost("/api/auth/revoke", (JsonElement b) =>
        {
            lock (s.Sync)
            {
                var r = s.AuthRecords.FirstOrDefault(x => x.Id == b.Long("id"));
                if (r == null) return CloudState.Fail("授权记录不存在");
                if (r.AuthType != 1) return CloudState.Fail("被授权的云机不能取消授权");
                s.AuthRecords.Remove(r);
                if (s.Phone(r.PhoneId) is { } p) p.PhoneAuthStatus = "0";
            }
            return CloudState.Ok(msg: "取消授权成功");
        });

        app.MapPost("/api/auth/grant", (JsonElement b) =>
        {
            var subUser = b.Str("subUser") ?? "";
            var days = b.Int("days");
            string pwd;
            try { pwd = Encoding.UTF8.GetString(s.Rsa.Decrypt(Convert.FromBase64String(b.Str("pwd") ?? ""), RSAEncryptionPadding.Pkcs1)); }
            catch (Exception) { pwd = null; }
            lock (s.Sync)
            {
                var p = s.Phone(b.Long("userCardId"));
                if (p == null) return CloudState.Fail("云机不存在");
                if (string.IsNullOrEmpty(s.SecondaryPassword)) return CloudState.Fail("请先设置二级密码");
                if (pwd != s.SecondaryPassword) return CloudState.Fail("二级密码错误");
                if (subUser.Length != 11 || !subUser.StartsWith('1') || !subUser.All(char.IsDigit)) return CloudState.Fail("授权账号格式错误");
                if (p.AuthPhone != "0" || p.PhoneAuthStatus == "1") return CloudState.Fail("该云机不能授权");
                if (days <= 0 || days * 1440 > p.ValidTime) return CloudState.Fail("授权天数不可超过云手机的有效期");
                p.PhoneAuthStatus = "1";
                s.AuthRecords.Add(new AuthRecord
                {
                    Id = s.AuthRecords.Select(r => r.Id).DefaultIfEmpty().Max() + 1,
                    PhoneId = p.Id,
                    PhoneName = p.DiskName,
                    SubUser = subUser,
                    AuthType = 1,
                    AuthCode = Convert.ToHexString(RandomNumberGenerator.GetBytes(4)),
                    Expire = DateTime.Now.AddDays(days),
                });
            }
            return CloudState.Ok(msg: "授权成功");
        });

        app.MapPost("/api/activation/exchange", (JsonElement b) =>
        {
            var type = b.Int("type");
            var codes = b.Strs("codes");
            var ids = b.Longs("ids");
            List<Phone> added = new();
            lock (s.Sync)
            {
                var found = codes.Select(c => s.ActivationCodes.FirstOrDefault(x => x.Code == c && !x.Used)).ToList();
                var failed = codes.Where((c, i) => found[i] == null).ToList();
                if (codes.Count == 0) return CloudState.Fail("请输入激活码");
                if (failed.Count > 0) return CloudState.Fail($"{failed.Count}个激活码无效", 2100, failed);
                if (type == 2)
                {
                    var phones = ids.Select(s.Phone).ToList();
                    if (phones.Count == 0 || phones.Contains(null)) return CloudState.Fail("云机不存在");
                    if (phones.Count > 1 && phones.Count != codes.Count) return CloudState.Fail("兑换码数量需匹配已选台数");
                    for (int i = 0; i < found.Count; i++)
                    {
                        var p = phones[phones.Count == 1 ? 0 : i];
                        p.Expire = (p.Overdue ? DateTime.Now : p.Expire).AddDays(found[i].Days);
                    }
                }
                else
                {
                    foreach (var code in found)
                    {
                        var id = s.Phones.Max(x => x.Id) + 1;
                        var p = new Phone
                        {
                            Id = id, UserCardId = id + 5000, DiskName = $"云机{id}", GroupId = s.Groups[0].Id,
                            ResourceId = s.Phones.Max(x => x.ResourceId) + 1, Sn = $"SN-{id}", Index = s.Phones.Count + 1,
                            Ctime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), Expire = DateTime.Now.AddDays(code.Days),
                            BuyVipType = 1, BuyVipTypeString = "标准版", AndroidVersion = "Android 10",
                        };
                        s.Phones.Add(p);
                        added.Add(p);
                    }
                }
                found.ForEach(c => c.Used = true);
            }
            if (added.Count > 0)
            {
                s.Push("allData", s.AllPhones());
                s.Push("notice", $"新增{added.Count}台云机");
            }
            return CloudState.Ok(added.Select(p => p.Id).ToList(), "兑换成功");
        });

        app.MapPost("/api/stat/point", (JsonElement b) =>
        {
            s.BuriedPoints.AddOrUpdate(b.Str("name") ?? "", 1, (_, n) => n + 1);
            return CloudState.Ok();
        });

        app.MapGet("/api/rsa/publicKey", () => CloudState.Ok(s.Rsa.ExportSubjectPublicKeyInfoPem()));
    }

    /// <summary>Checks the ids (known, not expired, idle, plus the operation's own rule) and starts the operation on all of them.</summary>
    static IResult Operate(CloudState s, JsonElement b, int operateStatus, int businessStatus, Action<Phone> done, Func<Phone, string> refuse)
    {
        var ids = b.Longs("ids");
        lock (s.Sync)
        {
            var phones = ids.Select(s.Phone).ToList();
            if (ids.Count == 0) return CloudState.Fail("请选择云机");
            if (phones.Contains(null)) return CloudState.Fail($"云机不存在: {ids[phones.IndexOf(null)]}");
            foreach (var p in phones)
            {
                var why = p.Overdue ? "云机已过期" : p.BusinessStatus != 0 ? "云机正在操作中" : refuse?.Invoke(p);
                if (why != null) return CloudState.Fail($"{p.DiskName}: {why}");
            }
            s.Operate(phones, operateStatus, businessStatus, done);
        }
        return CloudState.Ok(msg: "操作成功");
    }

    /// <summary>
    /// A multi-control link: the program sends {"type":"fd","target":userCardId?,"data":command}.
    /// A command whose "type" is "cutting" (clipboard text) or "KeyoardInfo" (typed text) is applied
    /// to this link's phone and answered with {"type":..,"data":{"taskId":..,"status":0|1}}; app
    /// commands and other inputs are applied to the phone without an answer.
    /// Commands addressed to another phone (target) are ignored on this link.
    /// </summary>
    static async Task Control(CloudState s, WebSocket ws, long phoneId)
    {
        var buffer = new byte[64 * 1024];
        try
        {
            while (ws.State == WebSocketState.Open)
            {
                if (await ReadJson(ws, buffer) is not { } msg) break;
                if (msg.ValueKind == JsonValueKind.Undefined) continue;
                var phone = s.Phone(phoneId);
                var target = msg.Str("target");
                var data = msg.Get("data");
                if (phone == null || data == null || (target != null && target != phone.UserCardId.ToString())) continue;
                var type = Find(data.Value, "type");
                var taskId = Find(data.Value, "taskId");
                if (s.AppCommand(phone, data.Value)) continue;
                if (type is not ("cutting" or "KeyoardInfo") || taskId == null)
                {
                    s.Apply(phone, data.Value);
                    continue;
                }
                var text = Find(data.Value, "text") ?? "";
                var ok = !phone.Overdue && phone.Status != 2;
                if (ok && type == "cutting") phone.Clipboard = text;
                else if (ok) phone.LastInput = text;
                var answer = JsonSerializer.SerializeToUtf8Bytes(new { type, data = new { taskId, status = ok ? 0 : 1 } });
                await ws.SendAsync(answer, WebSocketMessageType.Text, true, default);
            }
        }
        catch (WebSocketException) { }
    }

    /// <summary>The next message on the socket as JSON: null when it closes, an undefined element when it is not JSON.</summary>
    internal static async Task<JsonElement?> ReadJson(WebSocket ws, byte[] buffer)
    {
        int count = 0;
        WebSocketReceiveResult r;
        do
        {
            r = await ws.ReceiveAsync(new ArraySegment<byte>(buffer, count, buffer.Length - count), default);
            count += r.Count;
        } while (!r.EndOfMessage && count < buffer.Length);
        if (r.MessageType == WebSocketMessageType.Close) return null;
        try { return JsonDocument.Parse(buffer.AsMemory(0, count)).RootElement; } catch (JsonException) { return default(JsonElement); }
    }

    /// <summary>The first property of that name at any depth, as text.</summary>
    static string Find(JsonElement e, string name)
    {
        if (e.ValueKind == JsonValueKind.Object)
        {
            if (e.Str(name) is { } v) return v;
            foreach (var p in e.EnumerateObject())
                if (Find(p.Value, name) is { } inner) return inner;
        }
        return null;
    }
}
