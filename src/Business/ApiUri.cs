/*
 * Holds the service's endpoint paths as constants, split across partial declarations next to the
 * VLogic calls that use them. Http.Resolve joins each path to the configured base address. None of
 * them starts with a slash, so each is appended to the base path instead of replacing it.
 */
namespace ZalveLix.Business;

/// <summary>Service paths, relative to VSettings.BaseUrl.</summary>
public static partial class ApiUri
{
    public const string PhoneList = "api/phone/list";
    public const string PhoneInfo = "api/phone/info";
    public const string GroupList = "api/group/list";
    public const string GroupMove = "api/group/move";
    public const string GroupDelete = "api/group/delete";
    public const string UserCardStatus = "api/phone/statusCount";
    public const string Reboot = "api/phone/reboot";
    public const string RestoreFactory = "api/phone/reset";
    public const string PowerOn = "api/phone/powerOn";
    public const string PowerOff = "api/phone/powerOff";
    public const string ChangePhone = "api/phone/change";
    public const string ScreenCap = "api/phone/screenshot";
    public const string SystemTime = "api/system/time";
    public const string MultiControlStart = "api/multiControl/start";
    public const string MultiControlStop = "api/multiControl/stop";
    public const string MultiControlChangeMaster = "api/multiControl/changeMaster";
    public const string AuthRecords = "api/auth/records";
    public const string AuthRecordDetail = "api/auth/detail";
    public const string RevokeAuth = "api/auth/revoke";
    public const string GrantAuth = "api/auth/grant";
    public const string ExchangeActivationCode = "api/activation/exchange";
    public const string BuriedPoint = "api/stat/point";
    public const string RsaPublicKey = "api/rsa/publicKey";
    /// <summary>Served by the pages' endpoints (PageEndpoints).</summary>
    public const string GetUpgradeVerison = "api/app/upgrade";
    /// <summary>
    /// A socket path. NotifyClient resolves it like the HTTP paths and then swaps the scheme for ws
    /// or wss.
    /// </summary>
    public const string NotifySocket = "ws/notify";
}
