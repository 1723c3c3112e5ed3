using System.Net.WebSockets;
using System.Text;
using WatsonWebsocket;
using ZalveLix.SDK.MessageChannels;

namespace ZalveLix.Tests;

public class StreamTests(ServerFixture server) : IClassFixture<ServerFixture>
{
    [Fact]
    public async Task PaasChannelPlaysThePhoneAndAnswersScreenshots()
    {
        var phones = (await VLogic.GetCloudPhoneListAll()).As().diskInfo;
        var paas = phones.Single(x => x.IsPaaS);
        Assert.Null(await MediaStreamClient.CreateAsync(phones.First(x => !x.IsPaaS)));

        using var client = await MediaStreamClient.CreateAsync(paas);
        Assert.NotNull(client);
        await client.SendClipBoardForControl("剪贴板");
        await client.SendTextForControl("ab");
        await client.SendKeyGroupControl(67);
        await client.SendToClipboardAndExecutePaste("c");
        await client.SendMultiTouchGroupControl(0, 10, 20, 360, 640, 1);
        await client.AppStart("com.android.browser");
        await client.AppUninstall("com.android.settings");

        // The channel applies messages in order, so the screenshot answer comes after the rest.
        var answer = new TaskCompletionSource<(int code, string data)>();
        client.ScreenShotStatus = (code, data) => answer.TrySetResult((code, data));
        await client.ScreenShot();
        var (code, url) = await answer.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal(0, code);
        var file = await client.DownloadFile(url);
        Assert.Equal(Path.Combine(Path.GetTempPath(), "cutscreen"), Path.GetDirectoryName(file));
        Assert.True(new FileInfo(file).Length > 0);

        var phone = server.State.Phone(paas.id);
        Assert.Equal("c", phone.Clipboard);
        Assert.Equal("ac", phone.LastInput);
        Assert.Contains("com.android.browser", phone.RunningApps);
        Assert.DoesNotContain(phone.Apps, x => x.PackageName == "com.android.settings");
        Assert.Contains(phone.Inputs, x => x.Contains("\"touch\""));
    }

    [Fact]
    public async Task VideoCommandsReachThePhoneWithTheirTaskId()
    {
        var start = await VLogic.MultiControlStart(new List<long> { 101, 103 }, 5101);
        var session = start.As();
        var answers = new List<string>();
        var got = new SemaphoreSlim(0);
        using var ws = new WatsonWsClient(new Uri(session.links[0]));
        ws.MessageReceived += (_, e) =>
        {
            var json = V.ParseElement(Encoding.UTF8.GetString(e.Data));
            lock (answers) answers.Add($"{V.As<string>(json, "type")} {V.As<string>(json, "data.taskId")} {V.As<int>(json, "data.status")}");
            got.Release();
        };
        await ws.StartAsync();
        await ws.SendAsync(VVideoCommand.Fd(VVideoCommand.Cutting("复制", "41")), WebSocketMessageType.Text);
        await ws.SendAsync(VVideoCommand.Fd(VVideoCommand.InputText("输入", 1, "42")), WebSocketMessageType.Text);
        Assert.True(await got.WaitAsync(TimeSpan.FromSeconds(10)) && await got.WaitAsync(TimeSpan.FromSeconds(10)));
        Assert.Equal(["cutting 41 0", "KeyoardInfo 42 0"], answers);
        Assert.Equal("复制", server.State.Phone(101).Clipboard);
        Assert.Equal("输入", server.State.Phone(101).LastInput);
        Assert.True((await VLogic.MultiControlStop(session.sessionId)).IsSuccess);

        // The stream window's own inputs go straight to the phone, unless it has expired.
        Assert.True((await VLogic.SendInput(103, VVideoCommand.Key(4))).IsSuccess);
        Assert.Contains(server.State.Phone(103).Inputs, x => x.Contains("\"keyCode\":4"));
        var refused = await VLogic.SendInput(102, VVideoCommand.Text("x"));
        Assert.False(refused.IsSuccess);
        Assert.Equal("云机已过期", refused.msg);
    }
}
