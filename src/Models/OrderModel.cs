namespace ZalveLix.Models;

/// <summary>A value-added service order; SystemTime and closeTime are Unix seconds, finishPay 2 awaits payment.</summary>
public class OrderModel
{
    public string orderNo { get; set; }
    public string orderDescription { get; set; }
    public string diskName { get; set; }
    public string totalPrice { get; set; }
    public string discount { get; set; }
    public string couponValue { get; set; }
    public string preferentialContent { get; set; }
    public string exceptTime { get; set; }
    public int finishPay { get; set; }
    public long closeTime { get; set; }
    public long? SystemTime { get; set; }
}
