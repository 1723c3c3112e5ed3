// Stand-in for the cloud-phone service: the state of the page area (agreements, the announced
// client version, the account's added-value service orders).
public record AgreementText(string Title, string Content);

public class AddedValueOrder
{
    public string OrderNo { get; set; }
    public string OrderDescription { get; set; }
    public string DiskName { get; set; }
    public string TotalPrice { get; set; }
    public string Discount { get; set; }
    public string CouponValue { get; set; }
    public string PreferentialContent { get; set; }
    public string ExceptTime { get; set; }
    /// <summary>2 awaiting payment (billing is not rebuilt, so nothing is ever paid here).</summary>
    public int FinishPay { get; set; } = 2;
    /// <summary>When the unpaid order closes, Unix seconds.</summary>
    public long CloseTime { get; set; }
}

public partial class CloudState
{
    public Dictionary<string, AgreementText> Agreements = new()
    {
        ["1"] = new("用户协议", "欢迎使用云手机客户端。&&一、账号：用户应妥善保管账号与二级密码。&&二、服务：云手机在服务期内提供，到期后需续费。"),
        ["2"] = new("隐私政策", "我们仅收集提供云手机服务所必需的信息。&&一、收集的信息：账号、设备标识。&&二、信息的使用：仅用于提供和改进服务。"),
    };

    public string NewVersion = "v1.1.0";
    public string NewVersionInfo = "1. 新增激活码批量续费&&2. 修复已知问题";

    public List<AddedValueOrder> Orders = new()
    {
        new() { OrderNo = "AV202401010001", OrderDescription = "云机01 续费 30 天", DiskName = "云机01", TotalPrice = "29.90", Discount = "0", CouponValue = "5元优惠券", PreferentialContent = "新用户立减",
            ExceptTime = DateTime.Now.AddDays(60).ToString("yyyy-MM-dd HH:mm:ss"), CloseTime = DateTimeOffset.Now.AddMinutes(15).ToUnixTimeSeconds() },
        new() { OrderNo = "AV202312150002", OrderDescription = "自动化脚本服务 30 天", TotalPrice = "9.90", Discount = "0",
            ExceptTime = DateTime.Now.AddDays(30).ToString("yyyy-MM-dd HH:mm:ss"), CloseTime = DateTimeOffset.Now.AddMinutes(-30).ToUnixTimeSeconds() },
    };
}
