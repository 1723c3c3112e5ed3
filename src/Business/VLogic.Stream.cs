using System.Text.Json.Nodes;

namespace ZalveLix.Business;

public static partial class ApiUri
{
    public const string GetCloudPhoneMount = "api/stream/mount";
    public const string PhoneInput = "api/stream/input";
}

public static partial class VLogic
{
    /// <summary>
    /// For a PaaS phone, data.link is the WebSocket link of its message channel.
    /// </summary>
    public static Task<ApiResult> GetCloudPhoneMount(long id) => Post(ApiUri.GetCloudPhoneMount, new { id });

    /// <summary>
    /// Sends one VVideoCommand (touch, key, text) to one phone.
    /// </summary>
    public static Task<ApiResult> SendInput(long id, string command) =>
        Post(ApiUri.PhoneInput, new { id, command = JsonNode.Parse(command) });
}
