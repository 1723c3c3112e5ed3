namespace ZalveLix.Models;

/// <summary>
/// An app installed on a phone, as the app list of CloudPhoneAppOperate shows it.
/// </summary>
public class AppPackage
{
    public string PackageName { get; set; }
    public string AppName { get; set; }
}

/// <summary>
/// A phone's device parameters: the request of PhoneParameterView and the answer of its detail.
/// </summary>
public class PhoneParameterModel
{
    public long userCardId { get; set; }
    public string brand { get; set; }
    public string model { get; set; }
    public string imei { get; set; }
    public string androidId { get; set; }
    public int executeType { get; set; }
}

public class TransferRecordModel
{
    public long id { get; set; }
    public string account { get; set; }
    public string createTime { get; set; }
    public int successCount { get; set; }
    public int failCount { get; set; }
    public List<TransferRecordPhoneModel> phones { get; set; } = new();
}

public class TransferRecordPhoneModel
{
    public long id { get; set; }
    public string diskName { get; set; }
    public bool success { get; set; }
    public string msg { get; set; }
}
