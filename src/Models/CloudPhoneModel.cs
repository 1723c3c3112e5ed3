using System.Text.Json.Serialization;

namespace ZalveLix.Models;

/// <summary>
/// One cloud phone as the service sends it. validTime is in minutes, residueTime in seconds
/// (time-billed phones only), ctime and exceptTime are "yyyy-MM-dd HH:mm:ss".
/// </summary>
public class CloudPhoneModel
{
    public long id { get; set; }
    public long userCardId { get; set; }
    public string diskName { get; set; }
    /// <summary>Name with the remaining days, filled in by the auth page.</summary>
    public string diskName2 { get; set; }
    public int groupId { get; set; }
    public string groupName { get; set; }
    public long resourceId { get; set; }
    public int validTime { get; set; }
    public string ctime { get; set; }
    public string exceptTime { get; set; }
    public string sn { get; set; }
    public int businessStatus { get; set; }
    public PhoneStatusEnum status { get; set; }
    public string authPhone { get; set; }
    public string freeTrial { get; set; }
    public int sourceType { get; set; }
    public string phoneAuthStatus { get; set; }
    public bool overdue { get; set; }
    public long residueTime { get; set; }
    /// <summary>1 in maintenance, 2 faulty.</summary>
    public int resourceStatus { get; set; }
    public int index { get; set; }
    public int buyVipType { get; set; }
    public string buyVipTypeString { get; set; }
    public string androidVersion { get; set; }
    /// <summary>0 monthly, 1 time-billed.</summary>
    public int billingType { get; set; }
    /// <summary>"arm" or "paas".</summary>
    public string platform { get; set; }

    [JsonIgnore] public int DiskNameOrderAsc { get; set; }
    [JsonIgnore] public int DiskNameOrderDesc { get; set; }
    [JsonIgnore] public int ValidTimeOrderAsc { get; set; }
    [JsonIgnore] public int ValidTimeOrderDesc { get; set; }
    [JsonIgnore] public int CreateTimeOrderAsc { get; set; }
    [JsonIgnore] public int CreateTimeOrderDesc { get; set; }

    [JsonIgnore] public bool IsTimePhone => billingType == 1;
    [JsonIgnore] public bool IsPaaS => platform == "paas";
    [JsonIgnore] public bool ExpiredLessThan7Day => validTime < 7 * 1440;
}
