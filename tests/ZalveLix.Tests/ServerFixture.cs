global using ZalveLix.Business;
global using ZalveLix.Foundation;
global using ZalveLix.Foundation.Enums;
global using ZalveLix.Foundation.Extensions;
global using ZalveLix.Models;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

// The program's settings (base address, token) are global, so test classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZalveLix.Tests;

/// <summary>
/// Starts a fresh stand-in service (seed state) in-process on a free loopback port for one test
/// class and points VSettings at it. ZALVELIX_DATA is a temporary folder for the whole run.
/// </summary>
public sealed class ServerFixture : IDisposable
{
    [ModuleInitializer]
    internal static void UseTemporaryDataDir() =>
        Environment.SetEnvironmentVariable("ZALVELIX_DATA", Directory.CreateTempSubdirectory("zalvelix-tests-").FullName);

    public WebApplication App { get; }
    public CloudState State { get; }

    public ServerFixture()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        App = Program.Start("--urls", $"http://127.0.0.1:{port}");
        State = App.Services.GetRequiredService<CloudState>();
        State.OperationMs = 300;
        var settings = VSettings.Get();
        settings.BaseUrl = $"http://127.0.0.1:{port}/";
        settings.Token = "test-token";
    }

    public void Dispose()
    {
        NotifyClient.Stop();
        App.StopAsync().GetAwaiter().GetResult();
        ((IDisposable)App).Dispose();
    }
}
