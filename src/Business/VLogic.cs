using System.IO;
using System.Text.Json;
using Serilog;

namespace ZalveLix.Business;

/// <summary>
/// The program's calls to the cloud-phone service. Every call answers a result (a failed request
/// gives a failure result); UI reactions stay with the callers.
/// </summary>
public static partial class VLogic
{
    /// <summary>POSTs body (JSON) to uri with the user's token and parses the answer.</summary>
    public static async Task<ApiResult> Post(string uri, object body = null) =>
        ApiResult.Parse<ApiResult>(await Http.PostAsync(uri, JsonSerializer.Serialize(body ?? new { }, ApiResult.Options), V.AuthorizationHeader));

    public static async Task<ApiResult<T>> Post<T>(string uri, object body = null) =>
        ApiResult.Parse<ApiResult<T>>(await Http.PostAsync(uri, JsonSerializer.Serialize(body ?? new { }, ApiResult.Options), V.AuthorizationHeader));

    public static Task<ApiResult<CloudPhoneListModel>> GetCloudPhoneListAll() => Post<CloudPhoneListModel>(ApiUri.PhoneList);

    public static Task<ApiResult<CloudPhoneModel>> GetPhoneObj(long id) => Post<CloudPhoneModel>(ApiUri.PhoneInfo, new { id });

    /// <summary>data is the group list (PhoneGroupModel).</summary>
    public static Task<ApiResult> GetMultiWindowMonitorGroupList() => Post(ApiUri.GroupList);

    public static Task<ApiResult> MoveMultiWindowMonitorGroupData(int groupId, List<long> ids) => Post(ApiUri.GroupMove, new { groupId, ids });

    /// <summary>The group's phones go back to the default group.</summary>
    public static Task<ApiResult> DelMultiWindowMonitorGroupOp(int groupId) => Post(ApiUri.GroupDelete, new { groupId });

    /// <summary>dueNumber, maintenanceNumber and faultNumber at the root of the answer.</summary>
    public static Task<ApiResult> GetUserCardStatusList() => Post(ApiUri.UserCardStatus);

    public static Task<ApiResult> Reboot(long[] ids) => Post(ApiUri.Reboot, new { ids });

    public static Task<ApiResult> RestoreFactory(long[] ids) => Post(ApiUri.RestoreFactory, new { ids });

    public static Task<ApiResult> PowerOn(long[] ids) => Post(ApiUri.PowerOn, new { ids });

    public static Task<ApiResult> PowerOff(long[] ids) => Post(ApiUri.PowerOff, new { ids });

    /// <summary>Takes a screenshot and saves it under %TEMP%/cutscreen; returns the file path, or null.</summary>
    public static async Task<string> ScreenCapCross(long id, ScreenTypes type, double quality)
    {
        var result = await Post(ApiUri.ScreenCap, new { id, type = type.ToString(), quality });
        var url = result.IsSuccess ? result.As<string>("data.url") : null;
        var bytes = url == null ? null : await Http.GetBytesAsync(url);
        if (bytes == null) return null;
        var folder = Path.Combine(Path.GetTempPath(), "cutscreen");
        Directory.CreateDirectory(folder);
        var ext = Path.GetExtension(url.Split('?')[0]);
        var path = Path.Combine(folder, $"{id}_{DateTime.Now:yyyyMMddHHmmssfff}{ext}");
        await File.WriteAllBytesAsync(path, bytes);
        return path;
    }

    /// <summary>The service's clock (local time); the local clock when the service does not answer.</summary>
    public static async Task<DateTime> GetServerSystemTime2()
    {
        var result = await Post(ApiUri.SystemTime);
        return result.IsSuccess ? DateTimeOffset.FromUnixTimeMilliseconds(result.As<long>("data")).LocalDateTime : DateTime.Now;
    }

    /// <summary>ids are phone ids or userCardIds; masterId the master's userCardId.</summary>
    public static Task<ApiResult<MultiControlModel>> MultiControlStart(IList<long> ids, long masterId) => Post<MultiControlModel>(ApiUri.MultiControlStart, new { ids, masterId });

    public static Task<ApiResult> MultiControlStop(string sessionId) => Post(ApiUri.MultiControlStop, new { sessionId });

    /// <summary>The session with its new master, or null.</summary>
    public static async Task<MultiControlModel> MultiControlChangeMaster(string sessionId, long userCardId)
    {
        var result = await Post<MultiControlModel>(ApiUri.MultiControlChangeMaster, new { sessionId, userCardId });
        return result.IsSuccess ? result.As() : null;
    }

    /// <summary>type "1" grants made by the user, "2" grants received, "" all.</summary>
    public static Task<ApiResult<List<AuthRecordModel>>> GetAuthRecords(string search, string type) => Post<List<AuthRecordModel>>(ApiUri.AuthRecords, new { search, type });

    public static async Task<AuthRecordDetailModel> GetAuthRecordDetails(long id)
    {
        var result = await Post<AuthRecordDetailModel>(ApiUri.AuthRecordDetail, new { id });
        return result.IsSuccess ? result.As() : null;
    }

    public static Task<ApiResult> RevokeAuth(long id) => Post(ApiUri.RevokeAuth, new { id });

    /// <summary>Grants a phone to another account; pwd is the RSA-encrypted secondary password (V.GetRsaPassword).</summary>
    public static Task<ApiResult> SetPhoneAuthUserPhone(string subUser, string pwd, long userCardId, int days) =>
        Post(ApiUri.GrantAuth, new { subUser, pwd, userCardId, days });

    /// <summary>type 1 adds devices, 2 renews ids. Status 2100 means some codes were rejected; data lists them.</summary>
    public static Task<ApiResult> BatchExchangeActivationCode(int type, List<string> codes, List<long> ids) =>
        Post(ApiUri.ExchangeActivationCode, new { type, codes, ids });

    public static async Task SystemBuriedPointStat(string name)
    {
        var result = await Post(ApiUri.BuriedPoint, new { name });
        if (!result.IsSuccess) Log.Warning("SystemBuriedPointStat {Name}: {Msg}", name, result.msg);
    }

    /// <summary>The service's RSA public key (PEM), or null.</summary>
    public static async Task<string> GetRsaPublicKey()
    {
        var result = ApiResult.Parse<ApiResult>(await Http.GetAsync(ApiUri.RsaPublicKey, V.AuthorizationHeader));
        return result.IsSuccess ? result.As<string>("data") : null;
    }
}
