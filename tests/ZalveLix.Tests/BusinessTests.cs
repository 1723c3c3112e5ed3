/*
 * Drives the business calls of VLogic against the in-process service from ServerFixture, checking
 * both the parsed answers and the service's CloudState. One fixture, and so one State, serves
 * every test in the class, so changes made by one test (moved groups, new phones, renewed days)
 * stay for the next. The tests compare with State where they can and use a different activation
 * code each. The push test starts NotifyClient, waits on its events and restores what it changed
 * in finally.
 */
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;

namespace ZalveLix.Tests;

public class BusinessTests(ServerFixture server) : IClassFixture<ServerFixture>
{
    /// <summary>
    /// The phone list answer parses to a model whose diskInfo holds the phones, while Groups reads
    /// its list from the answer's data path.
    /// </summary>
    static async Task<List<CloudPhoneModel>> Phones() => (await VLogic.GetCloudPhoneListAll()).As().diskInfo;

    static async Task<List<PhoneGroupModel>> Groups() => (await VLogic.GetMultiWindowMonitorGroupList()).As<List<PhoneGroupModel>>("data");

    [Fact]
    public async Task PhoneAndGroupListsComeFromTheServiceState()
    {
        var phones = await Phones();
        Assert.Equal(server.State.Phones.Select(x => x.Id), phones.Select(x => x.id));
        // Phone 102 is overdue in the service's state, and the refusals of RestoreFactory and
        // ScreenCapCross below also use it.
        Assert.True(phones.Single(x => x.id == 102).overdue);
        Assert.All(phones, x => Assert.Equal(server.State.Groups.Single(g => g.Id == x.groupId).GroupName, x.groupName));

        Assert.Equal(server.State.Groups.Select(x => x.GroupName), (await Groups()).Select(x => x.groupName));
        Assert.Equal("云机03", (await VLogic.GetPhoneObj(103)).As().diskName);
        Assert.False((await VLogic.GetPhoneObj(999)).IsSuccess);
    }

    [Fact]
    public async Task PhonesMoveToAGroupAndGoBackWhenItIsDeleted()
    {
        Assert.True((await VLogic.MoveMultiWindowMonitorGroupData(2, [101, 103])).IsSuccess);
        Assert.All((await Phones()).Where(x => x.id is 101 or 103), x => Assert.Equal(2, x.groupId));
        Assert.False((await VLogic.MoveMultiWindowMonitorGroupData(9, [101])).IsSuccess);

        Assert.True((await VLogic.DelMultiWindowMonitorGroupOp(2)).IsSuccess);
        Assert.DoesNotContain(2, (await Groups()).Select(x => x.id));
        // Afterwards phones 101, 103 and 104 are all expected in group 1, and group 1 itself
        // cannot be deleted.
        Assert.All((await Phones()).Where(x => x.id is 101 or 103 or 104), x => Assert.Equal(1, x.groupId));
        Assert.False((await VLogic.DelMultiWindowMonitorGroupOp(1)).IsSuccess);
    }

    [Fact]
    public async Task GrantIsListedUnderItsFilterAndRevoked()
    {
        // V.GetRsaPassword encrypts the password before it is sent, and a wrong one is answered
        // with the secondary-password error message.
        var wrong = await VLogic.SetPhoneAuthUserPhone("13812345678", await V.GetRsaPassword("bad"), 101, 5);
        Assert.Equal("二级密码错误", wrong.msg);
        var tooLong = await VLogic.SetPhoneAuthUserPhone("13812345678", await V.GetRsaPassword(server.State.SecondaryPassword), 108, 5);
        Assert.False(tooLong.IsSuccess);
        var granted = await VLogic.SetPhoneAuthUserPhone("13812345678", await V.GetRsaPassword(server.State.SecondaryPassword), 101, 5);
        Assert.True(granted.IsSuccess, granted.msg);

        // The second argument filters by grant type: "1" lists the grant just made and "2" only
        // type-2 records, while the first argument "不存在" matches nothing.
        var mine = (await VLogic.GetAuthRecords("", "1")).As();
        var record = Assert.Single(mine);
        Assert.Equal(("云机01", "13812345678", 1), (record.phoneName, record.subUser, record.authType));
        Assert.All((await VLogic.GetAuthRecords("", "2")).As(), x => Assert.Equal(2, x.authType));
        Assert.Empty((await VLogic.GetAuthRecords("不存在", "")).As());
        // validTime is in minutes and falls just short of the days granted: 5 days shows a value
        // from 5760 to 7199, so validTime / 1440 + 1 gives 5.
        Assert.Equal(5, (await VLogic.GetAuthRecordDetails(record.id)).validTime / 1440 + 1);

        // A revoked grant leaves the type-1 list and its details become null, and revoking a
        // type-2 record is refused.
        Assert.True((await VLogic.RevokeAuth(record.id)).IsSuccess);
        Assert.Empty((await VLogic.GetAuthRecords("", "1")).As());
        Assert.Null(await VLogic.GetAuthRecordDetails(record.id));
        Assert.False((await VLogic.RevokeAuth((await VLogic.GetAuthRecords("", "2")).As()[0].id)).IsSuccess);
    }

    [Fact]
    public async Task ActivationCodesAreAllOrNothing()
    {
        // One unknown code fails the whole batch with status 2100, and data lists the bad codes.
        // Phone 103 keeps its 1 day, and the valid code is not spent, since the next call uses it
        // again.
        var failed = await VLogic.BatchExchangeActivationCode(2, ["ZLX-30D-0001", "NOPE-0000"], [103]);
        Assert.Equal(2100, failed.status);
        Assert.Equal(["NOPE-0000"], failed.As<List<string>>("data"));
        Assert.Equal(1, (await Phones()).Single(x => x.id == 103).validTime / 1440);

        // Both codes then apply: 1 + 30 + 7 = 38 days.
        var renewed = await VLogic.BatchExchangeActivationCode(2, ["ZLX-30D-0001", "ZLX-07D-0001"], [103]);
        Assert.True(renewed.IsSuccess, renewed.msg);
        Assert.Equal(38, (await Phones()).Single(x => x.id == 103).validTime / 1440);

        var count = (await Phones()).Count;
        // Type 1 with no phone list adds a new phone, and using that code again gives 2100.
        Assert.True((await VLogic.BatchExchangeActivationCode(1, ["ZLX-30D-0002"], null)).IsSuccess);
        Assert.Equal(count + 1, (await Phones()).Count);
        Assert.Equal(2100, (await VLogic.BatchExchangeActivationCode(1, ["ZLX-30D-0002"], null)).status);
    }

    [Fact]
    public async Task MultiControlLinksAnswerCommandsUntilStopped()
    {
        // A session starts from card ids (5101, 5103) as well as from phone ids, and an unknown id
        // fails the start.
        var byCardIds = await VLogic.MultiControlStart([5101, 5103], 5101);
        Assert.Equal(2, byCardIds.As().links.Count);
        Assert.True((await VLogic.MultiControlStop(byCardIds.As().sessionId)).IsSuccess);
        Assert.False((await VLogic.MultiControlStart([101, 999], 5101)).IsSuccess);

        var model = (await VLogic.MultiControlStart([101, 103], 5101)).As();
        using var ws = new ClientWebSocket();
        await ws.ConnectAsync(new Uri(model.links[0]), default);
        // Fd wraps a cutting command that carries the text and task id "7". The answer echoes the
        // type and task id with status 0, and phone 101's clipboard takes the text.
        await ws.SendAsync(Encoding.UTF8.GetBytes(VVideoCommand.Fd(VVideoCommand.Cutting("你好", "7"))), WebSocketMessageType.Text, true, default);
        var buffer = new byte[1024];
        var answer = V.ParseElement(Encoding.UTF8.GetString(buffer, 0, (await ws.ReceiveAsync(buffer, default)).Count));
        Assert.Equal(("cutting", "7", 0), (V.As<string>(answer, "type"), V.As<string>(answer, "data.taskId"), V.As<int>(answer, "data.status")));
        Assert.Equal("你好", server.State.Phone(101).Clipboard);

        Assert.Equal(5103, (await VLogic.MultiControlChangeMaster(model.sessionId, 5103)).paasMasterId);
        // A stopped session cannot be stopped again, and changing its master then gives null.
        Assert.True((await VLogic.MultiControlStop(model.sessionId)).IsSuccess);
        Assert.False((await VLogic.MultiControlStop(model.sessionId)).IsSuccess);
        Assert.Null(await VLogic.MultiControlChangeMaster(model.sessionId, 5101));
    }

    [Fact]
    public async Task CardStatusCountsAreAtTheRootOfTheAnswer()
    {
        var counts = await VLogic.GetUserCardStatusList();
        Assert.Equal((1, 1), (counts.As<int>("maintenanceNumber"), counts.As<int>("faultNumber")));
    }

    [Fact]
    public async Task OperationsAndNewPhonesArePushed()
    {
        var pushes = new List<(long, int, int)>();
        var ended = new TaskCompletionSource();
        var lists = new List<List<CloudPhoneModel>>();
        var notice = new TaskCompletionSource<string>();
        // The handlers may run on another thread than the test, so the lists are locked. The test
        // waits for op 0 from phone 103 after RestoreFactory.
        Action<long, int, int> onStatus = (id, op, status) =>
        {
            lock (pushes) pushes.Add((id, op, status));
            if (id == 103 && op == 0) ended.TrySetResult();
        };
        Action<List<CloudPhoneModel>> onAllData = list => { lock (lists) lists.Add(list); };
        Action<string> onNotice = text => notice.TrySetResult(text);
        var operationMs = server.State.OperationMs;
        // 1500 ms keeps the reboot running long enough for the second Reboot of 101 to be refused,
        // and the old value is put back in finally.
        server.State.OperationMs = 1500;
        NotifyClient.BusinessStatusChanged += onStatus;
        NotifyClient.AllDataReceived += onAllData;
        NotifyClient.NoticeReceived += onNotice;
        NotifyClient.Start();
        try
        {
            while (!NotifyClient.IsConnected) await Task.Delay(20);
            Assert.True((await VLogic.Reboot([101])).success);
            // BusinessStatus 8 is set as soon as Reboot answers, matching the (101, 2, 8) push,
            // and the factory restore shows as 9.
            Assert.Equal(8, server.State.Phone(101).BusinessStatus);
            Assert.True((await VLogic.RestoreFactory([103])).success);
            Assert.False((await VLogic.Reboot([101])).success);
            Assert.False((await VLogic.Reboot([999])).success);
            Assert.False((await VLogic.RestoreFactory([102])).success);
            await ended.Task.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Contains((101L, 2, 8), pushes);
            Assert.Contains((103L, 2, 9), pushes);
            Assert.Contains((103L, 0, 9), pushes);

            // Adding a phone makes the service push a notice and a full phone list that holds the
            // new id returned in data.
            var added = (await VLogic.BatchExchangeActivationCode(1, ["ZLX-30D-0003"], null)).As<List<long>>("data");
            Assert.Equal("新增1台云机", await notice.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            lock (lists) Assert.Contains(lists, x => x.Any(p => p.id == added[0]));
        }
        finally
        {
            // NotifyClient is static and shared with later tests, so its handlers are removed and
            // it is stopped.
            NotifyClient.BusinessStatusChanged -= onStatus;
            NotifyClient.AllDataReceived -= onAllData;
            NotifyClient.NoticeReceived -= onNotice;
            NotifyClient.Stop();
            server.State.OperationMs = operationMs;
        }
    }

    [Fact]
    public async Task ScreenshotIsSavedAndServerTimeRead()
    {
        var path = await VLogic.ScreenCapCross(101, ScreenTypes.PNG, 0.8);
        Assert.True(File.Exists(path));
        Assert.Null(await VLogic.ScreenCapCross(102, ScreenTypes.PNG, 0.8));
        // ClockOffset shifts the service clock by two hours and is reset before the check, which
        // allows a minute either side of 120.
        server.State.ClockOffset = TimeSpan.FromHours(2);
        var serverTime = await VLogic.GetServerSystemTime2();
        server.State.ClockOffset = TimeSpan.Zero;
        Assert.InRange(serverTime, DateTime.Now.AddMinutes(119), DateTime.Now.AddMinutes(121));
        // Each buried point is counted under its name in State.BuriedPoints.
        await VLogic.SystemBuriedPointStat("测试");
        Assert.Equal(1, server.State.BuriedPoints["测试"]);
    }
}
