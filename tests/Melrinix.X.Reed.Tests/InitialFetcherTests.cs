/*
 * Runs the reader's hosted fetcher against a local HttpListener writer that answers with set JSON
 * pages and a set status, and records each URL with its Authorization header. FetchAsync
 * pre-stores event 3 as unprocessed and event 5 as processed, then waits for
 * initial-fetch-is-done. Queued drains the EventQueue. The tests expect requests for idGTE from
 * the highest known Id plus one, ending on an empty page or a refusal.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Melrinix.X.Victor;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Reader;

namespace Melrinix.X.Reed.Tests;

public class InitialFetcherTests
{
    // A writer on 127.0.0.1 that records each request and answers the pages in turn, then [].
    private sealed class Writer : IDisposable
    {
        private readonly HttpListener _listener = new();

        public Writer(HttpStatusCode status, params string[] pages)
        {
            // Binding port 0 lets the OS pick a free port; the port is read, then released so
            // HttpListener can bind it.
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            Prefix = $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/";
            port.Stop();
            _listener.Prefixes.Add(Prefix);
            _listener.Start();
            // The loop serves one request at a time and ends only when Dispose closes the listener
            // and GetContextAsync throws.
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    var context = await _listener.GetContextAsync();
                    Requests.Add($"{context.Request.RawUrl} {context.Request.Headers["Authorization"]}");
                    context.Response.StatusCode = (int)status;
                    // Request n gets page n, counting from 1, and every later request gets [];
                    // with two pages, the third request gets [].
                    var page = Requests.Count <= pages.Length ? pages[Requests.Count - 1] : "[]";
                    await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(page));
                    context.Response.Close();
                }
            });
        }

        public string Prefix { get; }

        public List<string> Requests { get; } = new();

        public void Dispose() => _listener.Close();
    }

    private static async Task<ServiceProvider> FetchAsync(string root, RecordingLogger? logger = null)
    {
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Writer:Root"] = root, ["Writer:Secret"] = "s3cret"
        }).Build();
        var services = new ServiceCollection().AddLogging(x => { if (logger is not null) x.AddProvider(logger); })
            .AddSingleton<IConfiguration>(configuration).AddReader().BuildServiceProvider();
        await services.GetRequiredService<IRawEventService<NoteEvent>>().AddRangeAsync(new NoteEvent[]
        {
            new() { Id = 3 }, new() { Id = 5, IsProcessed = true }
        });
        // RunContinuationsAsynchronously keeps the awaiting test from resuming inside the Set call
        // that completes it.
        var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        services.GetRequiredService<IAppState>().Subscribe<bool>("initial-fetch-is-done", x =>
        {
            // Only true completes the wait, since a second SetResult would throw.
            if (x) done.SetResult();
        });

        await services.GetRequiredService<IHostedService>().StartAsync(CancellationToken.None);
        // With a logger the fetch is expected to fail, so the caller polls the log instead.
        if (logger is null) await done.Task.WaitAsync(TimeSpan.FromSeconds(10));
        return services;
    }

    private static List<long?> Queued(IServiceProvider services)
    {
        var queue = services.GetRequiredService<EventQueue>();
        var ids = new List<long?>();
        // Keeps the final null, so every expected list ends in null.
        do ids.Add(queue.Dequeue()?.Id); while (ids[^1] is not null);
        return ids;
    }

    [Fact]
    public async Task Start_PagesAboveStoredMaxId_SavesAndQueuesStoredWithFetched()
    {
        using var writer = new Writer(HttpStatusCode.OK, """[{"id":7,"type":"a"},{"id":6}]""", """[{"id":8}]""");
        await using var services = await FetchAsync(writer.Prefix + "events");

        // Stored max 5 gives idGTE=6; the page holding 7 and 6 raises it to 8; page 8 gives 9,
        // whose [] ends paging.
        Assert.Equal(new[]
        {
            "/events?idGTE=6 Bearer s3cret", "/events?idGTE=8 Bearer s3cret", "/events?idGTE=9 Bearer s3cret"
        }, writer.Requests);
        var stored = services.GetRequiredService<IRawEventService<NoteEvent>>();
        var unprocessed = await stored.GetUnprocessedAsync();
        // Stored 3 stays unprocessed and 5 stays out as processed; fetched 6, 7 and 8 join 3 and
        // are queued in Id order.
        Assert.Equal(new[] { 3, 6, 7, 8 }, unprocessed.Select(x => x.Id).Order());
        Assert.Equal("a", unprocessed.Single(x => x.Id == 7).Type);
        Assert.Equal(new long?[] { 3, 6, 7, 8, null }, Queued(services));
    }

    [Fact]
    public async Task Start_WhenWriterRefuses_StopsPaging_AndQueuesStoredEvents_WithQueryRootGettingAmpersand()
    {
        using var writer = new Writer(HttpStatusCode.Unauthorized, """[{"id":6}]""");
        await using var services = await FetchAsync(writer.Prefix + "events?kind=note");

        // A root that already has a query takes idGTE after an ampersand, and the 401 ends paging
        // after one request.
        Assert.Equal(new[] { "/events?kind=note&idGTE=6 Bearer s3cret" }, writer.Requests);
        Assert.Equal(new long?[] { 3, null }, Queued(services));
    }

    [Fact]
    public async Task Start_WhenWriterIsUnreachable_LogsTheFailure_AndIsNotDone()
    {
        // Disposing at once leaves a prefix with nothing listening on it.
        var writer = new Writer(HttpStatusCode.OK);
        writer.Dispose();
        var logger = new RecordingLogger();
        await using var services = await FetchAsync(writer.Prefix + "events", logger);

        await Task.Run(async () =>
        {
            while (!logger.Lines.Contains("Initial fetch failed")) await Task.Delay(10);
        }).WaitAsync(TimeSpan.FromSeconds(10));
        // Reads false, the default, since the failed fetch never sets the flag true.
        Assert.False(services.GetRequiredService<IAppState>().Get<bool>("initial-fetch-is-done"));
    }
}
