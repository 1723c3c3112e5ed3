/*
 * Checks the dialog-level operations of VLogic (groups, renames, uploads, power, device change,
 * transfer and phone parameters) against the fixture's service, reading results back through the
 * phone list or CloudState. Phone re-reads the whole list and gives null once a phone is gone.
 * WaitFor polls for changes that the service applies after a delay.
 */
using ZalveLix.Foundation.Enums;

namespace ZalveLix.Tests;

public class DialogTests(ServerFixture server) : IClassFixture<ServerFixture>
{
    static async Task<CloudPhoneModel> Phone(long id) => (await VLogic.GetCloudPhoneListAll()).As().diskInfo.FirstOrDefault(x => x.id == id);

    /// <summary>
    /// Polls up to 50 times, 200 ms apart (about 10 s), then asserts the condition once more, so a
    /// timeout fails the test.
    /// </summary>
    static async Task WaitFor(Func<Task<bool>> done)
    {
        for (var i = 0; i < 50 && !await done(); i++) await Task.Delay(200);
        Assert.True(await done());
    }

    [Fact]
    public async Task GroupIsAddedAndRenamed()
    {
        Assert.True((await VLogic.AddMultiWindowMonitorGroup("测试组")).IsSuccess);
        var group = (await VLogic.GetMultiWindowMonitorGroupList()).As<List<PhoneGroupModel>>("data").Single(x => x.groupName == "测试组");
        // Duplicate group names are refused, and so, further down, is a blank new name.
        Assert.False((await VLogic.AddMultiWindowMonitorGroup("测试组")).IsSuccess);

        Assert.True((await VLogic.UpdateMultiWindowMonitorGroupName(group.id, "改名组")).IsSuccess);
        Assert.Contains((await VLogic.GetMultiWindowMonitorGroupList()).As<List<PhoneGroupModel>>("data"), x => x.id == group.id && x.groupName == "改名组");
        Assert.False((await VLogic.UpdateMultiWindowMonitorGroupName(group.id, " ")).IsSuccess);
    }

    [Fact]
    public async Task RenamesShowInTheNextPhoneList()
    {
        Assert.True((await VLogic.UpdateDiskName(101, "主力机")).IsSuccess);
        Assert.Equal("主力机", (await Phone(101)).diskName);

        // The suffix follows the order of the id list, not the ids: 104 comes first and gets -1,
        // while 103 gets -2.
        Assert.True((await VLogic.UpdateDiskNameBatch([104, 103], "批量")).IsSuccess);
        Assert.Equal("批量-1", (await Phone(104)).diskName);
        Assert.Equal("批量-2", (await Phone(103)).diskName);

        Assert.True((await VLogic.UpdateDiskNames([(103, "甲"), (104, "乙")])).IsSuccess);
        Assert.Equal(["甲", "乙"], [(await Phone(103)).diskName, (await Phone(104)).diskName]);

        // Phone 107 is refused with the message for phones that cannot be renamed, and an empty
        // batch name is refused too.
        var granted = await VLogic.UpdateDiskName(107, "别人的");
        Assert.Equal("获取的云机不能修改名称", granted.msg);
        Assert.False((await VLogic.UpdateDiskNameBatch([101], "")).IsSuccess);
    }

    [Fact]
    public async Task InstalledApkShowsInTheAppListOfThePhonesAsked()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        var apk = Path.Combine(dir, "com.demo.game.apk");
        var txt = Path.Combine(dir, "notes.txt");
        await File.WriteAllTextAsync(apk, "apk");
        await File.WriteAllTextAsync(txt, "text");

        // Type 1 accepts the .apk but refuses notes.txt, while type 2 takes notes.txt and stores
        // it on the phones, as phone 101's Files show.
        Assert.True((await VLogic.UploadFile([103], 1, apk)).IsSuccess);
        Assert.False((await VLogic.UploadFile([103], 1, txt)).IsSuccess);
        Assert.True((await VLogic.UploadFile([101, 103], 2, txt)).IsSuccess);
        Assert.Contains("notes.txt", server.State.Phone(101).Files);

        var apps = (await VLogic.GetPhoneApps([101, 103])).As();
        // The merged app list holds the installed package once, and phone 101 alone lacks it.
        Assert.Single(apps, x => x.PackageName == "com.demo.game");
        Assert.DoesNotContain((await VLogic.GetPhoneApps([101])).As(), x => x.PackageName == "com.demo.game");
        Assert.False((await VLogic.GetPhoneApps([999])).IsSuccess);
    }

    [Fact]
    public async Task ShutdownAndBootChangeThePhonesStatus()
    {
        // The status shows 关机中 once the delay has passed, and a second PowerOff of the same phone
        // is refused.
        Assert.True((await VLogic.PowerOff([106])).IsSuccess);
        await WaitFor(async () => (await Phone(106)).status == PhoneStatusEnum.关机中);
        Assert.False((await VLogic.PowerOff([106])).IsSuccess);
        Assert.True((await VLogic.PowerOn([106])).IsSuccess);
        await WaitFor(async () => (await Phone(106)).status == PhoneStatusEnum.开机中);
    }

    [Fact]
    public async Task DeviceChangeGivesThePhoneANewDevice()
    {
        var before = await Phone(101);
        // A device change gives the phone a new sn and resourceId, and the expired phone 102 is
        // refused.
        Assert.True((await VLogic.ChangeDevices([101])).IsSuccess);
        await WaitFor(async () => (await Phone(101)).sn != before.sn);
        Assert.NotEqual(before.resourceId, (await Phone(101)).resourceId);
        Assert.Equal("云机已过期", (await VLogic.ChangeDevices([102])).msg);
    }

    [Fact]
    public async Task TransferTakesThePhonesOffTheAccount()
    {
        // A wrong password, encrypted, is refused and phone 108 stays on the account.
        var wrong = await VLogic.TransferPhone([108], "13800000000", await V.GetRsaPassword(server.State.SecondaryPassword + "x"));
        Assert.Equal("二级密码错误", wrong.msg);
        Assert.NotNull(await Phone(108));

        // Of 108, 107 and 102 only 108 leaves the list. The result counts 1 success and 2
        // failures, and the record lists the outcomes in the order asked.
        var result = await VLogic.TransferPhone([108, 107, 102], "13800000000", await V.GetRsaPassword(server.State.SecondaryPassword));
        Assert.True(result.IsSuccess, result.msg);
        Assert.Equal((1, 2), (result.As().successCount, result.As().failCount));
        Assert.Null(await Phone(108));
        Assert.NotNull(await Phone(107));

        var record = (await VLogic.GetTransferRecord(result.As().id)).As();
        Assert.Equal("13800000000", record.account);
        Assert.Equal([true, false, false], record.phones.Select(x => x.success));
    }

    [Fact]
    public async Task ParametersSetAreReturnedByTheDetail()
    {
        var brands = (await VLogic.GetPhoneParameterBrands()).As();
        Assert.Contains("XIAOMI", brands);

        // executeType 4 with a brand has the service fill in imei and model, which the detail then
        // returns. A NOKIA request is refused and keeps the XIAOMI settings.
        var set = await VLogic.SetPhoneParameter(new PhoneParameterModel { userCardId = 5104, brand = "XIAOMI", executeType = 4 });
        Assert.True(set.IsSuccess, set.msg);
        var detail = (await VLogic.GetPhoneParameter(5104)).As();
        Assert.Equal(("XIAOMI", set.As().imei, set.As().model), (detail.brand, detail.imei, detail.model));

        Assert.False((await VLogic.SetPhoneParameter(new PhoneParameterModel { userCardId = 5104, brand = "NOKIA", executeType = 4 })).IsSuccess);
        Assert.Equal("XIAOMI", (await VLogic.GetPhoneParameter(5104)).As().brand);
    }
}
