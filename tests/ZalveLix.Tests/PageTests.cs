/*
 * Checks settings-page calls against the fixture's service: the secondary password, agreements,
 * upgrade info and orders.
 */
namespace ZalveLix.Tests;

public class PageTests(ServerFixture server) : IClassFixture<ServerFixture>
{
    [Fact]
    public async Task SecondaryPasswordIsStoredDecryptedAndGarbageIsRefused()
    {
        // The service decrypts the RSA password and stores the plain text. Plain input or an
        // encrypted blank is refused and leaves 654321 in place.
        var result = await VLogic.SetSecondaryPassword(await V.GetRsaPassword("654321"));
        Assert.True(result.IsSuccess, result.msg);
        Assert.Equal("654321", server.State.SecondaryPassword);

        Assert.False((await VLogic.SetSecondaryPassword("not-encrypted")).IsSuccess);
        Assert.False((await VLogic.SetSecondaryPassword(await V.GetRsaPassword(" "))).IsSuccess);
        Assert.Equal("654321", server.State.SecondaryPassword);
    }

    [Fact]
    public async Task AgreementTextComesByIndex()
    {
        var result = await VLogic.GetAgreement("2");
        Assert.True(result.IsSuccess, result.msg);
        Assert.Equal("隐私政策", result.As<string>("data.title"));

        // Index 9 has no agreement and gets the not-found message.
        var unknown = await VLogic.GetAgreement("9");
        Assert.False(unknown.IsSuccess);
        Assert.Equal("协议不存在", unknown.msg);
    }

    [Fact]
    public async Task UpgradeInfoCarriesTheAnnouncedVersion()
    {
        var version = server.State.NewVersion;
        // NewVersion is restored before the asserts, so a failure cannot leave it set for other
        // tests. The value is read both by path and through the model.
        server.State.NewVersion = "v2.3.4";
        var result = await Http.GetAsync<ApiResult<UpgradeVersionInfoModel>>(ApiUri.GetUpgradeVerison, V.AuthorizationHeader);
        server.State.NewVersion = version;
        Assert.True(result.IsSuccess, result.msg);
        Assert.Equal("v2.3.4", result.As<string>("newVersion"));
        Assert.Equal("v2.3.4", result.As().newVersion);
        Assert.Equal(server.State.NewVersionInfo, result.As().newVersionInfo);
    }

    [Fact]
    public async Task OrdersListTheAccountsAddedValueOrders()
    {
        var result = await VLogic.GetAddedValueServiceOrders();
        Assert.True(result.IsSuccess, result.msg);
        var orders = result.As();
        Assert.Equal(server.State.Orders.Select(x => x.OrderNo), orders.Select(x => x.orderNo));
        // SystemTime is in Unix seconds and must lie within a minute of now.
        Assert.InRange(orders[0].SystemTime.Value, DateTimeOffset.Now.ToUnixTimeSeconds() - 60, DateTimeOffset.Now.ToUnixTimeSeconds() + 60);
    }
}
