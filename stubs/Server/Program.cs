// Stand-in of the app's REST server for local runs: dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080 [--seed path]
namespace garderen.Server;

internal static class Program
{
    static async Task Main(string[] args)
    {
        string Arg(string name) => Array.IndexOf(args, name) is var i and >= 0 && i + 1 < args.Length ? args[i + 1] : null;
        var app = await ServerStandIn.StartAsync(Arg("--urls") ?? "http://127.0.0.1:5080", Arg("--seed"));
        Console.WriteLine(ServerStandIn.BaseUrl(app));
        await app.WaitForShutdownAsync();
    }
}
