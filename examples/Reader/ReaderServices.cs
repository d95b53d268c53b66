/*
 * Registers one shared in-memory state, the in-memory event store, the queue, the note handler and
 * the note fetcher as a hosted service. HandleEvents connects the handler to that state: each
 * event released on event-to-process is handled while is-ready-to-process is false.
 */
using Melrinix.X.Reed;
using Melrinix.X.Victor;
using Microsoft.Extensions.DependencyInjection;

namespace Reader;

/// <summary>
/// Registers the reader's parts and starts handing queued events to the handler.
/// </summary>
public static class ReaderServices
{
    public static IServiceCollection AddReader(this IServiceCollection services) => services
        .AddSingleton<IAppState, InMemoryAppState>()
        .AddSingleton<IRawEventService<NoteEvent>, InMemoryRawEventService>()
        .AddSingleton<EventQueue>()
        .AddSingleton<NoteHandler>()
        .AddHostedService<NoteFetcher>();

    public static void HandleEvents(this IServiceProvider services)
    {
        var appState = services.GetRequiredService<IAppState>();
        var handler = services.GetRequiredService<NoteHandler>();
        appState.Subscribe<IRawEvent?>("event-to-process", async rawEvent =>
        {
            // A null or non-note event returns here and leaves the ready flag as it was.
            if (rawEvent is not NoteEvent noteEvent) return;
            appState.Set("is-ready-to-process", false);
            await handler.HandleAsync(noteEvent.GetRequest<BaseMessage<Note>, Note>());
            noteEvent.IsProcessed = true;
            appState.Set("is-ready-to-process", true);
        });
        // Set only after subscribing, since EventQueueTests show that each true here can release
        // the next queued event.
        appState.Set("is-ready-to-process", true);
    }
}
