// Stand-in of the app's REST server for local runs and tests: starts it on 127.0.0.1 (port 0 =
// a free one) under /live_capture/, with the data of seed.json.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace garderen.Server;

public static class ServerStandIn
{
    /// <summary>Starts the server and returns it running; stop it with StopAsync or DisposeAsync.</summary>
    public static async Task<WebApplication> StartAsync(string url = "http://127.0.0.1:0", string seedPath = null)
    {
        var store = Store.Load(seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));
        var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.UseUrls(url);
        builder.Services.AddSingleton(store);
        var app = builder.Build();
        app.Run(ctx => Api.HandleAsync(ctx, store));
        await app.StartAsync();
        return app;
    }

    /// <summary>The URL the app's server setting takes, e.g. "http://127.0.0.1:5080/live_capture/".</summary>
    public static string BaseUrl(WebApplication app) => app.Urls.First().TrimEnd('/') + "/live_capture/";

    /// <summary>The in-memory data: the seed plus everything posted. Lock it before changing it.</summary>
    public static Store GetStore(WebApplication app) => app.Services.GetRequiredService<Store>();
}
