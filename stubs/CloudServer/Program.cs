// Stand-in for the cloud-phone service: a loopback ASP.NET Core minimal API.
// Run: dotnet run --project stubs/CloudServer -- --urls http://127.0.0.1:5080
public partial class Program
{
    public static void Main(string[] args) => Start(args).WaitForShutdown();

    /// <summary>Builds and starts the stand-in (e.g. Start("--urls", "http://127.0.0.1:5099")); the state is the CloudState service.</summary>
    public static WebApplication Start(params string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var state = new CloudState();
        builder.Services.AddSingleton(state);
        var app = builder.Build();
        app.UseWebSockets();
        CoreEndpoints.Map(app, state);
        DialogEndpoints.Map(app, state);
        StreamEndpoints.Map(app, state);
        PageEndpoints.Map(app, state);
        app.Start();
        return app;
    }
}
