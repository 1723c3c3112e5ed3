// Stand-in for the cloud-phone service: secondary password, agreements, the client upgrade
// notice and the added-value service orders.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

public static class PageEndpoints
{
    public static void Map(WebApplication app, CloudState state)
    {
        app.MapPost("/api/user/secondaryPassword", (JsonElement b) =>
        {
            string password;
            try { password = Encoding.UTF8.GetString(state.Rsa.Decrypt(Convert.FromBase64String(b.Str("password") ?? ""), RSAEncryptionPadding.Pkcs1)); }
            catch (Exception) { return CloudState.Fail("密码格式错误", 400); }
            if (string.IsNullOrWhiteSpace(password)) return CloudState.Fail("二级密码不能为空", 400);
            lock (state.Sync) state.SecondaryPassword = password;
            return CloudState.Ok(msg: "二级密码设置成功");
        });

        app.MapPost("/api/agreement", (JsonElement b) =>
            state.Agreements.TryGetValue(b.Str("index") ?? "", out var a)
                ? CloudState.Ok(new { title = a.Title, content = a.Content.Replace("&&", "\n") })
                : CloudState.Fail("协议不存在", 404));

        app.MapGet("/api/app/upgrade", () => CloudState.Ok(
            new { newVersion = state.NewVersion, newVersionInfo = state.NewVersionInfo },
            root: new() { ["newVersion"] = state.NewVersion }));

        app.MapPost("/api/order/addedValueList", (JsonElement b) =>
        {
            var now = DateTimeOffset.Now.ToUnixTimeSeconds();
            lock (state.Sync)
                return CloudState.Ok(state.Orders.Select(o => new
                {
                    o.OrderNo, o.OrderDescription, o.DiskName, o.TotalPrice, o.Discount, o.CouponValue, o.PreferentialContent,
                    o.ExceptTime, o.FinishPay, o.CloseTime, systemTime = now
                }).ToList());
        });
    }
}
