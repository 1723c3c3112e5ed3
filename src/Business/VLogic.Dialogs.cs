/*
 * Adds the service calls behind the dialogs: renaming groups and phones, file upload, listing
 * installed apps, device change, phone transfer and phone parameters. Most calls wrap VLogic.Post,
 * whose anonymous-object member names become the JSON field names. UploadFile instead builds a
 * multipart form and sends it on its own client. ChangeDevices sends one request per id, in list
 * order.
 */
using System.IO;
using System.Net.Http;
using Serilog;

namespace ZalveLix.Business;

public static partial class ApiUri
{
    public const string AddGroup = "api/group/add";
    public const string RenameGroup = "api/group/rename";
    public const string RenamePhone = "api/phone/rename";
    public const string RenamePhoneBatch = "api/phone/renameBatch";
    public const string RenamePhoneEach = "api/phone/renameEach";
    public const string UploadFile = "api/file/upload";
    public const string PhoneApps = "api/phone/apps";
    public const string TransferPhone = "api/phone/transfer";
    public const string TransferRecord = "api/phone/transferRecord";
    public const string PhoneParameterBrands = "api/phone/parameter/brands";
    public const string SetPhoneParameter = "api/phone/parameter/set";
    public const string GetPhoneParameter = "api/phone/parameter/get";
}

public static partial class VLogic
{
    /// <summary>
    /// A separate client with a 30-minute timeout, so uploads are not bound by the 30-second limit
    /// of Http's shared client.
    /// </summary>
    static readonly HttpClient uploadClient = new() { Timeout = TimeSpan.FromMinutes(30) };

    public static Task<ApiResult> AddMultiWindowMonitorGroup(string groupName) => Post(ApiUri.AddGroup, new { groupName });

    public static Task<ApiResult> UpdateMultiWindowMonitorGroupName(int groupId, string groupName) => Post(ApiUri.RenameGroup, new { groupId, groupName });

    public static Task<ApiResult> UpdateDiskName(long id, string diskName) => Post(ApiUri.RenamePhone, new { id, diskName });

    /// <summary>One name for all phones; the service appends -1, -2, ... in the list's order.</summary>
    public static Task<ApiResult> UpdateDiskNameBatch(List<long> ids, string diskName) => Post(ApiUri.RenamePhoneBatch, new { ids, diskName });

    public static Task<ApiResult> UpdateDiskNames(List<(long id, string diskName)> items) =>
        Post(ApiUri.RenamePhoneEach, new { items = items.Select(x => new { x.id, x.diskName }) });

    /// <summary>Uploads a file for the phones: fileType 1 installs it as an APK, 2 pushes it as a file.</summary>
    public static async Task<ApiResult> UploadFile(List<long> cardIds, int fileType, string path)
    {
        try
        {
            // The file stream must stay open while SendAsync reads it through StreamContent. Being
            // declared first, it is disposed last.
            await using var file = File.OpenRead(path);
            // Ids go as one comma-joined field, so [11, 12] becomes "11,12". The file part carries
            // only the file name, not the local path.
            using var content = new MultipartFormDataContent
            {
                { new StringContent(string.Join(",", cardIds)), "cardIds" },
                { new StringContent(fileType.ToString()), "fileType" },
                { new StreamContent(file), "file", Path.GetFileName(path) },
            };
            using var request = new HttpRequestMessage(HttpMethod.Post, Http.Resolve(ApiUri.UploadFile)) { Content = content };
            if (!string.IsNullOrEmpty(V.AuthorizationHeader)) request.Headers.TryAddWithoutValidation("Authorization", V.AuthorizationHeader);
            using var response = await uploadClient.SendAsync(request);
            return ApiResult.Parse<ApiResult>(await response.Content.ReadAsStringAsync());
        }
        catch (Exception ex) when (ex is HttpRequestException or IOException or TaskCanceledException or UnauthorizedAccessException)
        {
            Log.Error(ex, nameof(UploadFile));
            return new ApiResult { status = -1, msg = "上传失败" };
        }
    }

    /// <summary>The apps installed on the phones (each package once).</summary>
    public static Task<ApiResult<List<AppPackage>>> GetPhoneApps(List<long> ids) => Post<List<AppPackage>>(ApiUri.PhoneApps, new { ids });

    /// <summary>Moves each phone to a new device, one request per phone; stops at the first failure.</summary>
    public static async Task<ApiResult> ChangeDevices(List<long> ids)
    {
        // An empty list returns this preset failure, because the loop never runs. Otherwise the
        // result is the last request's. For example, ids [1, 2, 3] with 2 failing return 2's
        // failure, and 3 is never sent.
        var result = new ApiResult { status = -1, msg = "请选择云机" };
        foreach (var id in ids)
        {
            // The unused v1 to v3 fields are sent as empty strings to fill the request shape.
            result = await Post(ApiUri.ChangePhone, new IdRequest<long, string, string, string>(id, "", "", ""));
            if (!result.IsSuccess) break;
        }
        return result;
    }

    /// <summary>Gives the phones to another account; password is the RSA-encrypted secondary password. data is the transfer's record.</summary>
    public static Task<ApiResult<TransferRecordModel>> TransferPhone(List<long> ids, string account, string password) =>
        Post<TransferRecordModel>(ApiUri.TransferPhone, new { ids, account, password });

    public static Task<ApiResult<TransferRecordModel>> GetTransferRecord(long id) => Post<TransferRecordModel>(ApiUri.TransferRecord, new { id });

    public static async Task<ApiResult<List<string>>> GetPhoneParameterBrands() =>
        ApiResult.Parse<ApiResult<List<string>>>(await Http.GetAsync(ApiUri.PhoneParameterBrands, V.AuthorizationHeader));

    public static Task<ApiResult<PhoneParameterModel>> SetPhoneParameter(PhoneParameterModel m) => Post<PhoneParameterModel>(ApiUri.SetPhoneParameter, m);

    public static Task<ApiResult<PhoneParameterModel>> GetPhoneParameter(long userCardId) => Post<PhoneParameterModel>(ApiUri.GetPhoneParameter, new { userCardId });
}
