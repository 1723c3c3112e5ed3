// Stand-in for the cloud-phone service: its in-memory state, seeded from seed.json, and the
// answer/push helpers that every endpoint file uses.
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

public partial class Phone
{
    public long Id { get; set; }
    public long UserCardId { get; set; }
    public string DiskName { get; set; }
    public int GroupId { get; set; }
    public string GroupName { get; set; }
    public long ResourceId { get; set; }
    public string Sn { get; set; }
    public string Ctime { get; set; }
    [JsonIgnore] public DateTime Expire { get; set; }
    public string ExceptTime => Expire.ToString("yyyy-MM-dd HH:mm:ss");
    /// <summary>Minutes left.</summary>
    public int ValidTime => (int)Math.Max(0, (Expire - DateTime.Now).TotalMinutes);
    public bool Overdue => DateTime.Now > Expire;
    /// <summary>Seconds left, sent for time-billed phones only.</summary>
    public long ResidueTime => BillingType == 1 ? (long)Math.Max(0, (Expire - DateTime.Now).TotalSeconds) : 0;
    /// <summary>8 rebooting, 9 resetting, 11 changing device, 12 faulty, 0 idle.</summary>
    public int BusinessStatus { get; set; }
    /// <summary>PhoneStatusEnum: 0 运行中, 1 开机中 (booted), 2 关机中 (shut down).</summary>
    public int Status { get; set; }
    /// <summary>"1" when another account granted this phone to the user.</summary>
    public string AuthPhone { get; set; } = "0";
    public string FreeTrial { get; set; } = "0";
    public int SourceType { get; set; }
    /// <summary>"1" while the user has granted this phone to another account.</summary>
    public string PhoneAuthStatus { get; set; } = "0";
    /// <summary>1 in maintenance, 2 faulty.</summary>
    public int ResourceStatus { get; set; }
    public int Index { get; set; }
    public int BuyVipType { get; set; }
    public string BuyVipTypeString { get; set; }
    public string AndroidVersion { get; set; }
    /// <summary>0 monthly, 1 time-billed.</summary>
    public int BillingType { get; set; }
    /// <summary>"arm" or "paas".</summary>
    public string Platform { get; set; } = "arm";
    [JsonIgnore] public string Clipboard { get; set; }
    [JsonIgnore] public string LastInput { get; set; }
}

public class PhoneGroup
{
    public int Id { get; set; }
    public string GroupName { get; set; }
}

public class AuthRecord
{
    public long Id { get; set; }
    public long PhoneId { get; set; }
    public string PhoneName { get; set; }
    public string SubUser { get; set; }
    /// <summary>1 granted by the user, 2 granted to the user.</summary>
    public int AuthType { get; set; }
    public int Authority { get; set; } = 1;
    public int AuthStatus { get; set; }
    public string AuthCode { get; set; }
    [JsonIgnore] public DateTime Expire { get; set; }
    public string ExceptTime => Expire.ToString("yyyy-MM-dd HH:mm:ss");
    public int ValidTime => (int)Math.Max(0, (Expire - DateTime.Now).TotalMinutes);
}

public class ActivationCode
{
    public string Code { get; set; }
    public int Days { get; set; }
    public bool Used { get; set; }
}

public class ControlSession
{
    public string SessionId { get; set; }
    public List<long> PhoneIds { get; set; }
    public List<string> Links { get; set; }
    public long PaasMasterId { get; set; }
    public ConcurrentDictionary<WebSocket, long> Sockets { get; } = new();
}

public partial class CloudState
{
    public static readonly JsonSerializerOptions Web = new(JsonSerializerDefaults.Web) { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    public static readonly byte[] PreviewPng = Convert.FromBase64String(
        "iVBORw0KGgoAAAANSUhEUgAAAFoAAACgCAIAAAADw+wqAAAA1UlEQVR42u3QMQ0AAAgDsKlCEv4zBXyoaFIFzWx5UaBDhw4dOnTo0KFDhw4dOnTo0KFDhw506NChQ4cOHTp06NChQ4cOHTp06NChAx06dOjQoUOHDh06dOjQoUOHDh06dOhAhw4dOnTo0KFDhw4dOnTo0KFDhw4dOtChQ4cOHTp06NChQ4cOHTp06NChQ4cOdOjQoUOHDh06dOjQoUOHDh06dOjQocOCDh06dOjQoUOHDh06dOjQoUOHDh060KFDhw4dOnTo0KFDhw4dOnTo0KFDhw62B8uyeJqStWk6AAAAAElFTkSuQmCC");

    public readonly object Sync = new();
    public List<Phone> Phones = new();
    public List<PhoneGroup> Groups = new();
    public List<ActivationCode> ActivationCodes = new();
    public List<AuthRecord> AuthRecords = new();
    public ConcurrentDictionary<string, ControlSession> Sessions = new();
    public ConcurrentDictionary<string, int> BuriedPoints = new();
    public string SecondaryPassword;
    public readonly RSA Rsa = RSA.Create(1024);
    /// <summary>How long a reboot, reset, device change or power on/off takes.</summary>
    public int OperationMs = 3000;
    /// <summary>How far the service's clock runs ahead of the local one.</summary>
    public TimeSpan ClockOffset;
    readonly ConcurrentDictionary<WebSocket, SemaphoreSlim> listeners = new();

    public CloudState()
    {
        using var stream = typeof(CloudState).Assembly.GetManifestResourceStream("seed.json");
        var seed = JsonNode.Parse(stream);
        SecondaryPassword = (string)seed["secondaryPassword"];
        Groups = seed["groups"].Deserialize<List<PhoneGroup>>(Web);
        ActivationCodes = seed["activationCodes"].Deserialize<List<ActivationCode>>(Web);
        foreach (var node in seed["phones"].AsArray())
        {
            var p = node.Deserialize<Phone>(Web);
            p.Expire = DateTime.Now.AddDays((double)node["expireDays"]);
            p.Ctime = DateTime.Now.AddDays((double)node["createdDays"]).ToString("yyyy-MM-dd HH:mm:ss");
            Phones.Add(p);
        }
        foreach (var node in seed["authRecords"].AsArray())
        {
            var r = node.Deserialize<AuthRecord>(Web);
            r.PhoneName = Phone(r.PhoneId).DiskName;
            r.Expire = DateTime.Now.AddDays((double)node["expireDays"]);
            AuthRecords.Add(r);
        }
    }

    public Phone Phone(long id) => Phones.FirstOrDefault(x => x.Id == id);

    /// <summary>A phone by its id or by its userCardId (the program sends either).</summary>
    public Phone PhoneByAnyId(long id) => Phones.FirstOrDefault(x => x.Id == id) ?? Phones.FirstOrDefault(x => x.UserCardId == id);

    /// <summary>The phone as sent to the program (group name filled in).</summary>
    public Phone Out(Phone p)
    {
        p.GroupName = Groups.FirstOrDefault(g => g.Id == p.GroupId)?.GroupName ?? "";
        return p;
    }

    public List<Phone> AllPhones()
    {
        lock (Sync) return Phones.Select(Out).ToList();
    }

    public static IResult Ok(object data = null, string msg = "操作成功", Dictionary<string, object> root = null) => Answer(200, msg, data, root);

    public static IResult Fail(string msg, int status = 500, object data = null) => Answer(status, msg, data, null);

    static IResult Answer(int status, string msg, object data, Dictionary<string, object> root)
    {
        var body = new Dictionary<string, object> { ["status"] = status, ["msg"] = msg, ["success"] = status == 200, ["data"] = data };
        foreach (var kv in root ?? new()) body[kv.Key] = kv.Value;
        return Results.Json(body, Web);
    }

    /// <summary>
    /// Notification socket messages: {"type":"businessStatus","data":{"id","operateStatus","businessStatus"}},
    /// {"type":"allData","data":[phone,...]}, {"type":"notice","data":"text"}.
    /// </summary>
    public void Push(string type, object data)
    {
        var bytes = JsonSerializer.SerializeToUtf8Bytes(new { type, data }, Web);
        foreach (var (ws, gate) in listeners) _ = Send(ws, gate, bytes);
    }

    public static async Task Send(WebSocket ws, SemaphoreSlim gate, byte[] bytes)
    {
        await gate.WaitAsync();
        try { if (ws.State == WebSocketState.Open) await ws.SendAsync(bytes, WebSocketMessageType.Text, true, default); }
        catch { }
        finally { gate.Release(); }
    }

    public async Task Listen(WebSocket ws)
    {
        listeners[ws] = new SemaphoreSlim(1);
        var buffer = new byte[4096];
        try
        {
            while (ws.State == WebSocketState.Open && (await ws.ReceiveAsync(buffer, default)).MessageType != WebSocketMessageType.Close) { }
        }
        catch (WebSocketException) { }
        listeners.TryRemove(ws, out _);
    }

    /// <summary>
    /// Marks the phones busy (businessStatus) and pushes the start; after OperationMs it applies
    /// done, clears the busy state, pushes the end (operateStatus 0) and the whole list.
    /// </summary>
    public void Operate(List<Phone> phones, int operateStatus, int businessStatus, Action<Phone> done)
    {
        foreach (var p in phones)
        {
            p.BusinessStatus = businessStatus;
            Push("businessStatus", new { id = p.Id, operateStatus, businessStatus });
        }
        _ = Task.Run(async () =>
        {
            await Task.Delay(OperationMs);
            lock (Sync)
                foreach (var p in phones)
                {
                    p.BusinessStatus = 0;
                    done?.Invoke(p);
                }
            foreach (var p in phones) Push("businessStatus", new { id = p.Id, operateStatus = 0, businessStatus });
            Push("allData", AllPhones());
        });
    }
}

public static class JsonBody
{
    public static JsonElement? Get(this JsonElement e, string name) =>
        e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var v) && v.ValueKind != JsonValueKind.Null ? v : null;

    public static long Long(this JsonElement e, string name) => e.Get(name) is { } v ? (v.ValueKind == JsonValueKind.String ? long.Parse(v.GetString()) : v.GetInt64()) : 0;

    public static int Int(this JsonElement e, string name) => (int)e.Long(name);

    public static string Str(this JsonElement e, string name) => e.Get(name) is { } v ? (v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText()) : null;

    public static List<long> Longs(this JsonElement e, string name) =>
        e.Get(name) is { ValueKind: JsonValueKind.Array } v ? v.EnumerateArray().Select(x => x.ValueKind == JsonValueKind.String ? long.Parse(x.GetString()) : x.GetInt64()).ToList() : new();

    public static List<string> Strs(this JsonElement e, string name) =>
        e.Get(name) is { ValueKind: JsonValueKind.Array } v ? v.EnumerateArray().Select(x => x.GetString()).ToList() : new();
}
