namespace ZalveLix.Models;

/// <summary>One authorisation record; authType 1 granted by the user, 2 granted to the user.</summary>
public class AuthRecordModel
{
    public long id { get; set; }
    public long phoneId { get; set; }
    public string phoneName { get; set; }
    public string subUser { get; set; }
    public int authType { get; set; }
    public string exceptTime { get; set; }
}

public class AuthRecordDetailModel
{
    public long id { get; set; }
    public string phoneName { get; set; }
    public string subUser { get; set; }
    public string authCode { get; set; }
    /// <summary>0 view only, 1 can control.</summary>
    public int authority { get; set; }
    /// <summary>0 unused, 1 in use.</summary>
    public int authStatus { get; set; }
    public string exceptTime { get; set; }
    /// <summary>Minutes left.</summary>
    public int? validTime { get; set; }
}
