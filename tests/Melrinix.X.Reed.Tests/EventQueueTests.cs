/*
 * Drives EventQueue through the in-memory state and records each event released on
 * event-to-process by its Id. The test expects each is-ready-to-process set to true to release one
 * queued event.
 */
using Melrinix.X.Victor;
using Reader;

namespace Melrinix.X.Reed.Tests;

public class EventQueueTests
{
    private readonly InMemoryAppState _appState = new();
    private readonly List<long?> _released = new();
    private readonly EventQueue _queue;

    public EventQueueTests()
    {
        _queue = new EventQueue(_appState);
        _appState.Subscribe<IRawEvent?>("event-to-process", x => _released.Add(x?.Id));
    }

    private static NoteEvent Event(int id) => new() { Id = id };

    [Fact]
    public void Batch_GoesOutOnceEach_InIdOrder_OneForEachSwitchToReady()
    {
        // The duplicate Id 3 and the unordered Ids test de-duplication and sorting.
        _queue.Enqueue(new[] { Event(3), Event(1), Event(3), Event(2) });
        Assert.Empty(_released);

        for (var i = 0; i < 4; i++) _appState.Set("is-ready-to-process", true);
        // Four ready signals over three distinct events mean the fourth releases null.
        Assert.Equal(new long?[] { 1, 2, 3, null }, _released);

        _queue.Enqueue(Event(9));
        // Once the queue has released null, a new event goes out at once, with no further ready
        // signal.
        Assert.Equal(9, _released[^1]);
    }

    [Fact]
    public void EmptyOrNullBatch_ReleasesNothing()
    {
        // Readiness is primed first and its null release cleared, so only the empty and null
        // batches could add entries.
        _appState.Set("is-ready-to-process", true);
        _released.Clear();

        _queue.Enqueue(Array.Empty<IRawEvent>());
        _queue.Enqueue((IEnumerable<IRawEvent>)null!);
        Assert.Empty(_released);
    }
}
