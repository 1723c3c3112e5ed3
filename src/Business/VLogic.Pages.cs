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
    public static async Task<ApiResult> SetSecondaryPassword(string pwd) =>
        (await Http.PostAsync(ApiUri.SetSecondaryPassword, new { password = pwd }.Json(), V.AuthorizationHeader)).Json<ApiResult>();

    /// <summary>
    /// data: {title, content} of the agreement with that index.
    /// </summary>
    public static async Task<ApiResult> GetAgreement(string index) =>
        (await Http.PostAsync(ApiUri.GetAgreement, new { index }.Json(), V.AuthorizationHeader)).Json<ApiResult>();

    public static async Task<ApiResult<List<OrderModel>>> GetAddedValueServiceOrders() =>
        (await Http.PostAsync(ApiUri.GetAddedValueServiceOrders, "{}", V.AuthorizationHeader)).Json<ApiResult<List<OrderModel>>>();
}
