/*
 * Parses service answers into result objects and reads typed values from their data or from extra
 * root fields. Parse turns the answer text into a result, and unreadable text becomes status -1.
 * As walks a dotted path down nested objects and Read deserializes the element it finds, giving
 * default for missing, null or unconvertible values.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Serilog;

namespace ZalveLix.Business;

/// <summary>
/// A service answer: {"status":200,"msg":"...","success":true,"data":...}, possibly with more
/// fields at the root (e.g. dueNumber).
/// </summary>
public class ApiResult
{
    public static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web);

    public int status { get; set; }
    public string msg { get; set; }
    public bool success { get; set; }
    public JsonElement data { get; set; }
    [JsonExtensionData] public Dictionary<string, JsonElement> root { get; set; }

    /// <summary>
    /// Success is judged only by status 200; the success field is not consulted.
    /// </summary>
    [JsonIgnore] public bool IsSuccess => status == 200;

    /// <summary>Reads a dotted path from the root of the answer: "data", "data.url", "dueNumber".</summary>
    public T As<T>(string path)
    {
        var parts = path.Split('.');
        JsonElement e = data;
        // The first segment picks the start: "data" uses data, and any other name must be a root
        // extension field, else default. For example, "dueNumber" reads root["dueNumber"].
        if (parts[0] != "data" && (root == null || !root.TryGetValue(parts[0], out e))) return default;
        foreach (var part in parts.Skip(1))
        {
            if (e.ValueKind != JsonValueKind.Object || !e.TryGetProperty(part, out e)) return default;
        }
        return Read<T>(e);
    }

    protected static T Read<T>(JsonElement e)
    {
        if (e.ValueKind is JsonValueKind.Undefined or JsonValueKind.Null) return default;
        try
        {
            return e.Deserialize<T>(Options);
        }
        catch (Exception ex) when (ex is JsonException or InvalidOperationException or FormatException)
        {
            Log.Error(ex, "ApiResult.Read {Type}", typeof(T).Name);
            return default;
        }
    }

    /// <summary>Parses an answer text; unreadable text gives a failure result.</summary>
    public static R Parse<R>(string text) where R : ApiResult, new()
    {
        try
        {
            // A JSON literal null also deserializes to null, so it becomes the same -1 failure
            // result.
            return JsonSerializer.Deserialize<R>(text, Options) ?? new R { status = -1, msg = "数据解析失败" };
        }
        catch (JsonException)
        {
            return new R { status = -1, msg = "数据解析失败" };
        }
    }
}

public class ApiResult<T> : ApiResult
{
    public T As() => Read<T>(data);
}
