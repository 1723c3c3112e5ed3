/*
 * Exercises MediaStreamClient on the PaaS phone and VLogic.SendInput, then checks what CloudState
 * recorded for each phone.
 */
using ZalveLix.SDK.MessageChannels;

namespace ZalveLix.Tests;

public class StreamTests(ServerFixture server) : IClassFixture<ServerFixture>
{
    [Fact]
    public async Task PaasChannelPlaysThePhoneAndAnswersScreenshots()
    {
        var phones = (await VLogic.GetCloudPhoneListAll()).As().diskInfo;
        var paas = phones.Single(x => x.IsPaaS);
        // A phone that is not PaaS gets no client.
        Assert.Null(await MediaStreamClient.CreateAsync(phones.First(x => !x.IsPaaS)));

        using var client = await MediaStreamClient.CreateAsync(paas);
        Assert.NotNull(client);
        await client.SendClipBoardForControl("剪贴板");
        // Key code 67 (Android's delete key) removes the b and the paste adds c, so LastInput ends
        // as ac and the clipboard as c.
        await client.SendTextForControl("ab");
        await client.SendKeyGroupControl(67);
        await client.SendToClipboardAndExecutePaste("c");
        await client.SendMultiTouchGroupControl(0, 10, 20, 360, 640, 1);
        await client.AppStart("com.android.browser");
        await client.AppUninstall("com.android.settings");

        // The channel applies messages in order, so the screenshot answer comes after the rest.
        var answer = new TaskCompletionSource<(int code, string data)>();
        // The callback is set before ScreenShot so that an early answer is not lost.
        client.ScreenShotStatus = (code, data) => answer.TrySetResult((code, data));
        await client.ScreenShot();
        var (code, url) = await answer.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal(0, code);
        // The image is downloaded into the cutscreen folder under the temp path.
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
    public async Task StreamWindowInputsGoStraightToThePhone()
    {
        Assert.True((await VLogic.SendInput(103, VVideoCommand.Key(4))).IsSuccess);
        // The key is recorded as JSON carrying keyCode 4, and the expired phone 102 is refused.
        Assert.Contains(server.State.Phone(103).Inputs, x => x.Contains("\"keyCode\":4"));
        var refused = await VLogic.SendInput(102, VVideoCommand.Text("x"));
        Assert.False(refused.IsSuccess);
        Assert.Equal("云机已过期", refused.msg);
    }
}
