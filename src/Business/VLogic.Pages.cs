namespace ZalveLix.Business;

public static partial class ApiUri
{
    public const string SetSecondaryPassword = "api/user/secondaryPassword";
    public const string GetAgreement = "api/agreement";
    public const string GetAddedValueServiceOrders = "api/order/addedValueList";
}

public static partial class VLogic
{
    /// <summary>
    /// pwd is the password as V.GetRsaPassword encrypts it.
    /// </summary>
    public static Task<ApiResult> SetSecondaryPassword(string pwd) => Post(ApiUri.SetSecondaryPassword, new { password = pwd });

    /// <summary>
    /// data: {title, content} of the agreement with that index.
    /// </summary>
    public static Task<ApiResult> GetAgreement(string index) => Post(ApiUri.GetAgreement, new { index });

    public static Task<ApiResult<List<OrderModel>>> GetAddedValueServiceOrders() => Post<List<OrderModel>>(ApiUri.GetAddedValueServiceOrders);
}
