using System.Net;
using Avalonia;
using Avalonia.Headless;
using Avalonia.Threading;
using SeldeRix.Desktop;

[assembly: AvaloniaTestApplication(typeof(SeldeRix.Tests.TestApp))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SeldeRix.Tests;

public static class TestApp
{
    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}

/// <summary>The network as the tests serve it: an answer per address, 404 elsewhere; unreachable when Down.</summary>
public sealed class Hub : HttpMessageHandler
{
    public Dictionary<string, Func<HttpResponseMessage>> Routes { get; } = new();
    public bool Down { get; set; }

    public void Json(string url, string json) => Routes[url] = () => new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(json) };
    public void Bytes(string url, byte[] bytes) => Routes[url] = () => new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(bytes) };

    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        if (Down) throw new HttpRequestException("unreachable");
        return Task.FromResult(Routes.TryGetValue(request.RequestUri!.AbsoluteUri, out var route) ? route() : new HttpResponseMessage(HttpStatusCode.NotFound));
    }
}

public static class Temp
{
    public static string Folder()
    {
        var path = Path.Combine(Path.GetTempPath(), "selderix-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(path);
        return path;
    }

    /// <summary>Runs the UI's queued work until the condition holds.</summary>
    public static async Task Until(Func<bool> condition)
    {
        for (var i = 0; i < 300 && !condition(); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(10);
        }
        Assert.True(condition());
    }
}
