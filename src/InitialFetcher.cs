/*
 * Runs once at host start to catch up on raw events. It loads the unprocessed events stored
 * locally, then pages through a remote writer endpoint for events whose ids are at or above the
 * next id. It saves the newly fetched events and queues all of them on EventQueue. A shared flag,
 * named by FetchStateName, is set to false when fetching begins and to true after the queue is
 * filled. Fetching runs in the background after StartAsync returns, and StopAsync does nothing, so
 * shutdown does not wait for it.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Melrinix.X.Victor;
using System.Text.Json;

namespace Melrinix.X.Reed;

public abstract class InitialFetcher<T> : IHostedService
    where T : class, IRawEvent, new()
{
    protected readonly IServiceProvider ServiceProvider;
    protected readonly ILogger<InitialFetcher<T>> Logger;
    protected readonly string WriterRoot;
    protected readonly string WriterSecret;
    protected string FetchStateName { get; set; } = "initial-fetch-is-done";

    protected InitialFetcher(IServiceProvider serviceProvider, IConfiguration configuration,
        ILogger<InitialFetcher<T>> logger)
    {
        ServiceProvider = serviceProvider;
        // Both keys are read once, and the ! only silences nullability warnings; it does not check
        // that the keys exist.
        WriterRoot = configuration.GetValue<string>("Writer:Root")!;
        WriterSecret = configuration.GetValue<string>("Writer:Secret")!;
        Logger = logger;
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        Logger.LogInformation("Starting initial fetcher");
        // The fetch task is not awaited, so startup continues and the "done" log below only means
        // the fetch was started; a failure is logged when it happens.
        FetchAsync(cancellationToken).ContinueWith(task => Logger.LogError(task.Exception, "Initial fetch failed"),
            TaskContinuationOptions.OnlyOnFaulted);
        Logger.LogInformation("Initial fetcher done");
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;

    protected virtual async Task FetchAsync(CancellationToken cancellationToken)
    {
        // The scope keeps the scoped services alive for the whole fetch and disposes them when it
        // ends, because a hosted service has no scope of its own.
        using var scope = ServiceProvider.CreateScope();
        var appState = scope.ServiceProvider.GetRequiredService<IAppState>();
        var rawEventService = scope.ServiceProvider.GetRequiredService<IRawEventService<T>>();
        var queue = scope.ServiceProvider.GetRequiredService<EventQueue>();
        // If any later step throws, the flag stays false.
        appState.Set(FetchStateName, false);
        T[] events = await rawEventService.GetUnprocessedAsync();
        long maxId = await rawEventService.GetMaxIdAsync();
        // Paging starts one past the highest stored id, so a maximum of 41 asks for idGTE=42.
        maxId++;
        using var client = new HttpClient();

        client.DefaultRequestHeaders.Authorization =
            new("Bearer", WriterSecret);
        var newEvents = await FetchAsync(client, maxId, cancellationToken).ConfigureAwait(false);
        var fetchedEvents = new List<T>();

        if (events.Length != 0)
            fetchedEvents.AddRange(events);
        // Each non-empty page moves the start to one past its highest id. An empty page, an HTTP
        // error or a null result returns an empty array and ends the loop.
        while (newEvents.Length != 0)
        {
            fetchedEvents.AddRange(newEvents);
            maxId = newEvents.Max(x => x.Id) + 1;
            newEvents = await FetchAsync(client, maxId, cancellationToken);
        }

        // Only the fetched events are added; the stored unprocessed ones lead the list and are
        // queued with them.
        await rawEventService.AddRangeAsync(fetchedEvents.Skip(events.Length));
        await rawEventService.SaveChangesAsync();
        queue.Enqueue(fetchedEvents);
        appState.Set(FetchStateName, true); // initial import is done
    }

    protected virtual async Task<T[]> FetchAsync(HttpClient client, long maxId = 0,
        CancellationToken cancellationToken = default)
    {
        string url = WriterRoot;
        // Appends idGTE with & when the root already has a query string, and with ? otherwise.
        url += WriterRoot.Contains('?') ? "&" : "?";
        url += $"idGTE={maxId}";
        Logger.LogInformation("Fetching events from {Url}", url);
        var response = await client.GetAsync(url, cancellationToken).ConfigureAwait(false);
        // The body is read before the status check so that an error response can be logged with
        // its content.
        var content = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
        {
            Logger.LogError(
                "Failed to fetch events from writer. {response.StatusCode}: {Content}", response.StatusCode, content);
            return Array.Empty<T>();
        }

        var events = Deserialize(content);

        if (events is null)
        {
            Logger.LogError("Failed to deserialize events from writer: {Content}", content);
            return Array.Empty<T>();
        }

        Logger.LogInformation("Fetched {events.Length} events from writer", events.Length);
        return events;
    }

    /// <summary>
    /// Expects a JSON array with camelCase property names. A literal null yields null, while
    /// malformed JSON throws and faults the background fetch.
    /// </summary>
    protected virtual T[]? Deserialize(string json) =>
        JsonSerializer.Deserialize<T[]>(json, new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        });
}
