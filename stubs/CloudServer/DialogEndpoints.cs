// Stand-in for the cloud-phone service: the endpoints the monitor's dialogs call (groups, names,
// file upload, app list, device change, transfer, device parameters).
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http.Features;

public static class DialogEndpoints
{
    public static void Map(WebApplication app, CloudState state)
    {
        app.MapPost("/api/group/add", (JsonElement body) =>
        {
            var name = body.Str("groupName")?.Trim();
            if (string.IsNullOrEmpty(name)) return CloudState.Fail("分组名称不能为空", 400);
            lock (state.Sync)
            {
                if (state.Groups.Any(x => x.GroupName == name)) return CloudState.Fail("分组名称已存在", 400);
                var group = new PhoneGroup { Id = state.Groups.Select(x => x.Id).DefaultIfEmpty(0).Max() + 1, GroupName = name };
                state.Groups.Add(group);
                return CloudState.Ok(group);
            }
        });

        app.MapPost("/api/group/rename", (JsonElement body) =>
        {
            var name = body.Str("groupName")?.Trim();
            if (string.IsNullOrEmpty(name)) return CloudState.Fail("分组名称不能为空", 400);
            lock (state.Sync)
            {
                var group = state.Groups.FirstOrDefault(x => x.Id == body.Int("groupId"));
                if (group == null) return CloudState.Fail("分组不存在", 404);
                if (state.Groups.Any(x => x != group && x.GroupName == name)) return CloudState.Fail("分组名称已存在", 400);
                group.GroupName = name;
                return CloudState.Ok(group);
            }
        });

        // Renames: {id, diskName}; {ids, diskName} numbers the phones in the list's order;
        // {items: [{id, diskName}]} gives each phone its own name.
        app.MapPost("/api/phone/rename", (JsonElement body) =>
            Rename(state, [(body.Long("id"), body.Str("diskName"))]));
        app.MapPost("/api/phone/renameBatch", (JsonElement body) =>
        {
            var name = body.Str("diskName")?.Trim();
            return string.IsNullOrEmpty(name) ? CloudState.Fail("云机名称不能为空", 400)
                : Rename(state, body.Longs("ids").Select((id, i) => (id, $"{name}-{i + 1}")).ToList());
        });
        app.MapPost("/api/phone/renameEach", (JsonElement body) =>
            Rename(state, body.Get("items")?.EnumerateArray().Select(x => (x.Long("id"), x.Str("diskName"))).ToList() ?? []));

        // multipart: file, cardIds (comma separated), fileType (1 install an APK, 2 push a file).
        app.MapPost("/api/file/upload", async (HttpRequest request) =>
        {
            request.HttpContext.Features.Get<IHttpMaxRequestBodySizeFeature>().MaxRequestBodySize = null;
            var form = await request.ReadFormAsync();
            var file = form.Files["file"];
            var fileType = form["fileType"].ToString();
            var ids = form["cardIds"].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries).Select(long.Parse).ToList();
            if (file == null || file.Length == 0) return CloudState.Fail("文件为空", 400);
            if (fileType == "1" && !file.FileName.EndsWith(".apk", StringComparison.OrdinalIgnoreCase)) return CloudState.Fail("请选择APK文件", 400);
            lock (state.Sync)
            {
                var phones = ids.Select(state.Phone).ToList();
                if (ids.Count == 0 || phones.Contains(null)) return CloudState.Fail("云机不存在", 404);
                var name = Path.GetFileNameWithoutExtension(file.FileName);
                foreach (var p in phones)
                {
                    p.Files.Add(file.FileName);
                    if (fileType == "1" && !p.Apps.Any(x => x.PackageName == name)) p.Apps.Add(new InstalledApp(name, name));
                }
                return CloudState.Ok(phones.Count);
            }
        });

        app.MapPost("/api/phone/apps", (JsonElement body) =>
        {
            lock (state.Sync)
            {
                var phones = body.Longs("ids").Select(state.Phone).Where(x => x != null).ToList();
                if (phones.Count == 0) return CloudState.Fail("云机不存在", 404);
                return CloudState.Ok(phones.SelectMany(x => x.Apps).DistinctBy(x => x.PackageName).ToList());
            }
        });

        // The secondary password comes RSA-encrypted (PKCS#1 v1.5, base64) with the public key.
        app.MapPost("/api/phone/transfer", (JsonElement body) =>
        {
            var account = body.Str("account");
            if (account == null || !Regex.IsMatch(account, @"^1[3-9]\d{9}$")) return CloudState.Fail("接收账号不正确", 400);
            string password;
            try { password = Encoding.UTF8.GetString(state.Rsa.Decrypt(Convert.FromBase64String(body.Str("password") ?? ""), RSAEncryptionPadding.Pkcs1)); }
            catch (Exception e) when (e is CryptographicException or FormatException) { password = null; }
            if (string.IsNullOrEmpty(state.SecondaryPassword)) return CloudState.Fail("请先设置二级密码", 400);
            if (password != state.SecondaryPassword) return CloudState.Fail("二级密码错误", 400);
            TransferRecord record;
            lock (state.Sync)
            {
                record = new TransferRecord { Id = state.TransferRecords.Count + 1, Account = account, CreateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") };
                foreach (var id in body.Longs("ids"))
                {
                    var p = state.Phone(id);
                    var reason = p == null ? "云机不存在" : p.AuthPhone != "0" ? "获取的云机不能转移" : p.PhoneAuthStatus != "0" ? "授权中的云机不能转移" : p.Overdue ? "已到期的云机不能转移" : null;
                    if (reason == null) state.Phones.Remove(p);
                    record.Phones.Add(new TransferRecordPhone(id, p?.DiskName, reason == null, reason ?? "转移成功"));
                }
                state.TransferRecords.Add(record);
            }
            if (record.SuccessCount > 0) state.Push("allData", state.AllPhones());
            return CloudState.Ok(record);
        });

        app.MapPost("/api/phone/transferRecord", (JsonElement body) =>
        {
            lock (state.Sync)
            {
                var record = state.TransferRecords.FirstOrDefault(x => x.Id == body.Long("id"));
                return record == null ? CloudState.Fail("记录不存在", 404) : CloudState.Ok(record);
            }
        });

        app.MapGet("/api/phone/parameter/brands", () => CloudState.Ok(CloudState.BrandModels.Keys.ToList()));

        // executeType 4: a new device of the given brand (new model, IMEI and Android ID).
        app.MapPost("/api/phone/parameter/set", (JsonElement body) =>
        {
            if (body.Int("executeType") != 4) return CloudState.Fail("不支持的操作", 400);
            var brand = body.Str("brand");
            if (brand == null || !CloudState.BrandModels.ContainsKey(brand)) return CloudState.Fail("不支持的品牌", 400);
            lock (state.Sync)
            {
                var p = state.PhoneByAnyId(body.Long("userCardId"));
                if (p == null) return CloudState.Fail("云机不存在", 404);
                p.Parameter = CloudState.NewParameter(p.UserCardId, brand);
                return CloudState.Ok(p.Parameter);
            }
        });

        app.MapPost("/api/phone/parameter/get", (JsonElement body) =>
        {
            lock (state.Sync)
            {
                var p = state.PhoneByAnyId(body.Long("userCardId"));
                if (p == null) return CloudState.Fail("云机不存在", 404);
                p.Parameter ??= CloudState.NewParameter(p.UserCardId, CloudState.BrandModels.Keys.First());
                return CloudState.Ok(p.Parameter);
            }
        });
    }

    static IResult Rename(CloudState state, List<(long id, string name)> items)
    {
        if (items.Count == 0) return CloudState.Fail("请选择云机", 400);
        if (items.Any(x => string.IsNullOrWhiteSpace(x.name))) return CloudState.Fail("云机名称不能为空", 400);
        lock (state.Sync)
        {
            var phones = items.Select(x => state.Phone(x.id)).ToList();
            if (phones.Contains(null)) return CloudState.Fail("云机不存在", 404);
            if (phones.Any(x => x.AuthPhone != "0")) return CloudState.Fail("获取的云机不能修改名称", 400);
            for (var i = 0; i < items.Count; i++) phones[i].DiskName = items[i].name.Trim();
        }
        return CloudState.Ok();
    }
}
