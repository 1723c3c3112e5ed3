// Stand-in for the cloud-phone service: what a phone keeps of the inputs from its stream window
// and PaaS message channel (the phone itself is not emulated).
using System.Text.Json;
using System.Text.Json.Serialization;

public partial class Phone
{
    /// <summary>The touch, key and text commands received, oldest first (last 200).</summary>
    [JsonIgnore] public List<string> Inputs { get; } = new();
    [JsonIgnore] public bool ImeOpen { get; set; }
    [JsonIgnore] public HashSet<string> RunningApps { get; } = new();
    /// <summary>Screenshots taken, by the number in their URL.</summary>
    [JsonIgnore] public int Shots { get; set; }
}

public partial class CloudState
{
    /// <summary>
    /// Applies one command ({"type":..} as the program's MediaStreamClient and VVideoCommand send
    /// it) to the phone; answers the reason when the phone refuses it, else null.
    /// </summary>
    public string Apply(Phone p, JsonElement cmd)
    {
        lock (Sync)
        {
            if (p.Overdue) return "云机已过期";
            if (p.Status == 2) return "云机已关机";
            var text = cmd.Str("text");
            var package = cmd.Str("packageName");
            switch (cmd.Str("type"))
            {
                case "touch" or "key":
                    p.Inputs.Add(cmd.GetRawText());
                    if (p.Inputs.Count > 200) p.Inputs.RemoveAt(0);
                    if (cmd.Str("type") == "key" && cmd.Int("keyCode") == 67 && !string.IsNullOrEmpty(p.LastInput))
                        p.LastInput = p.LastInput[..^1];
                    return null;
                case "text":
                    p.LastInput += text;
                    return null;
                case "clipboard":
                    p.Clipboard = text;
                    return null;
                case "paste":
                    p.Clipboard = text;
                    p.LastInput += text;
                    return null;
                case "imeOpen" or "imeClose":
                    p.ImeOpen = cmd.Str("type") == "imeOpen";
                    return null;
                case "appStart":
                    if (p.Apps.All(x => x.PackageName != package)) return "应用未安装";
                    p.RunningApps.Add(package);
                    return null;
                case "appStop":
                    p.RunningApps.Remove(package);
                    return null;
                case "appUninstall":
                    if (p.Apps.RemoveAll(x => x.PackageName == package) == 0) return "应用未安装";
                    p.RunningApps.Remove(package);
                    return null;
                default:
                    return "未知指令";
            }
        }
    }
}
