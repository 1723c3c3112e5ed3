// Stand-in for the cloud-phone service: the state of the dialog area (apps and files on each
// phone, device parameters, transfer records).
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

public partial class Phone
{
    [JsonIgnore] public List<InstalledApp> Apps { get; set; } = [new("com.android.browser", "浏览器"), new("com.android.settings", "设置")];
    [JsonIgnore] public List<string> Files { get; set; } = new();
    [JsonIgnore] public PhoneParameter Parameter { get; set; }
}

public record InstalledApp(string PackageName, string AppName);

public class PhoneParameter
{
    public long UserCardId { get; set; }
    public string Brand { get; set; }
    public string Model { get; set; }
    public string Imei { get; set; }
    public string AndroidId { get; set; }
}

public class TransferRecord
{
    public long Id { get; set; }
    public string Account { get; set; }
    public string CreateTime { get; set; }
    public int SuccessCount => Phones.Count(x => x.Success);
    public int FailCount => Phones.Count(x => !x.Success);
    public List<TransferRecordPhone> Phones { get; set; } = new();
}

public record TransferRecordPhone(long Id, string DiskName, bool Success, string Msg);

public partial class CloudState
{
    /// <summary>The brands a phone's parameters can take, with their models.</summary>
    public static readonly Dictionary<string, string[]> BrandModels = new()
    {
        ["HUAWEI"] = ["P40", "Mate 40", "nova 9"],
        ["XIAOMI"] = ["Mi 11", "Redmi K40", "Mi 10"],
        ["OPPO"] = ["Reno 6", "Find X3"],
        ["VIVO"] = ["X60", "S10"],
        ["SAMSUNG"] = ["Galaxy S21", "Galaxy A52"],
    };

    public List<TransferRecord> TransferRecords = new();

    public static PhoneParameter NewParameter(long userCardId, string brand) => new()
    {
        UserCardId = userCardId,
        Brand = brand,
        Model = BrandModels[brand][Random.Shared.Next(BrandModels[brand].Length)],
        Imei = "86" + string.Concat(Enumerable.Range(0, 13).Select(_ => Random.Shared.Next(10))),
        AndroidId = Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant(),
    };

    /// <summary>
    /// An app command of OneGroupControl ("data" of a multi-control message:
    /// {type: unInstallAppWithPackage | startAppWithPackage | closeAppWithPackage, value: ..packageName..})
    /// applied to the phone as its message channel applies appUninstall / appStart / appStop.
    /// False when data is not an app command.
    /// </summary>
    public bool AppCommand(Phone p, JsonElement data)
    {
        var type = data.Str("type") switch
        {
            "unInstallAppWithPackage" => "appUninstall",
            "startAppWithPackage" => "appStart",
            "closeAppWithPackage" => "appStop",
            _ => null,
        };
        if (type == null) return false;
        Apply(p, JsonSerializer.SerializeToElement(new { type, packageName = PackageName(data) }));
        return true;
    }

    static string PackageName(JsonElement e) => e.ValueKind switch
    {
        JsonValueKind.Object => e.Str("packageName") ?? e.EnumerateObject().Select(x => PackageName(x.Value)).FirstOrDefault(x => x != null),
        JsonValueKind.Array => e.EnumerateArray().Select(PackageName).FirstOrDefault(x => x != null),
        _ => null,
    };
}
