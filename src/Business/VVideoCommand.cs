using System.Text.Json;

namespace ZalveLix.Business;

/// <summary>
/// The commands a phone takes, as JSON: sent inside {"type":"fd","data":...} over the multi-control
/// links, or to one phone through VLogic.SendInput. The phone answers "cutting" and "KeyoardInfo"
/// with {type, data:{taskId, status}}.
/// </summary>
public static class VVideoCommand
{
    /// <summary>
    /// Types the text into the focused field; type 1 types it through the keyboard.
    /// </summary>
    public static string InputText(string text, int type, string taskId) =>
        JsonSerializer.Serialize(new { type = "KeyoardInfo", data = new { taskId, text, inputType = type } });

    /// <summary>
    /// Puts the text on the phone's clipboard.
    /// </summary>
    public static string Cutting(string text, string taskId) =>
        JsonSerializer.Serialize(new { type = "cutting", data = new { taskId, text } });

    public static string Touch(int action, int x, int y, int w, int h, int id) =>
        JsonSerializer.Serialize(new { type = "touch", action, x, y, w, h, id });

    public static string Key(int keyCode) => JsonSerializer.Serialize(new { type = "key", keyCode });

    public static string Text(string text) => JsonSerializer.Serialize(new { type = "text", text });

    /// <summary>
    /// The group-control envelope the multi-control links take.
    /// </summary>
    public static string Fd(string command) => $"{{\"type\":\"fd\",\"data\":{command}}}";
}
