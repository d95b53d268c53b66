/*
 * Buffers raw events in order and hands them one at a time to shared app state under
 * "event-to-process" whenever the "is-ready-to-process" flag is true. A hand-off happens when that
 * flag changes to true and right after events are added. An empty queue stores null as the event
 * to process.
 */
using Melrinix.X.Victor;

namespace Melrinix.X.Reed;

public sealed class EventQueue
{
    private readonly Queue<IRawEvent> _queue;
    private readonly IAppState _appState;

    public EventQueue(IAppState appState)
    {
        _appState = appState;
        _queue = new Queue<IRawEvent>();
        _appState.Subscribe<bool>("is-ready-to-process", IsReadyToProcessChanged);
    }

    public void Enqueue(IRawEvent rawEvent)
    {
        _queue.Enqueue(rawEvent);
        DequeueOnEnqueueIfPossible();
    }

    public void Enqueue(IEnumerable<IRawEvent> rawEvents)
    {
        if (rawEvents is null || rawEvents.Any() is false) return;
        // A batch is deduplicated by Id and sorted ascending, so ids 5, 3, 5 are queued as 3, 5.
        // Events already in the queue are not compared against the batch.
        var distinct =
            rawEvents.DistinctBy(x => x.Id)
                .OrderBy(x => x.Id);
        foreach (var rawEvent in distinct.ToArray())
        {
            _queue.Enqueue(rawEvent);
        }

        DequeueOnEnqueueIfPossible();
    }

    public IRawEvent? Dequeue() =>
        _queue.Count < 1 ? null : _queue.Dequeue();

    private void IsReadyToProcessChanged(bool value)
    {
        if (value) _appState.Set("event-to-process", Dequeue());
    }

    private void DequeueOnEnqueueIfPossible()
    {
        // A flag that was never set reads as null and so counts as false.
        var isReadyToProcess = _appState.Get<bool?>("is-ready-to-process").GetValueOrDefault();
        if (isReadyToProcess) _appState.Set("event-to-process", Dequeue());
    }
}
