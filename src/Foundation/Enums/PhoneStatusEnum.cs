namespace ZalveLix.Foundation.Enums;

/// <summary>
/// Power state of a cloud phone as the service reports it (CloudPhoneModel.status).
/// </summary>
public enum PhoneStatusEnum
{
    运行中 = 0,
    开机中 = 1,
    关机中 = 2,
}
