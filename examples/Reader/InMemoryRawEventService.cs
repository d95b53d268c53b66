using Melrinix.X.Victor;

namespace Reader;

/// <summary>
/// Keeps the events in memory, keyed by Id as in a table: adding a stored Id again throws.
/// </summary>
public sealed class InMemoryRawEventService : IRawEventService<NoteEvent>
{
    private readonly Dictionary<long, NoteEvent> _events = new();

    public Task<NoteEvent[]> GetUnprocessedAsync() =>
        Task.FromResult(_events.Values.Where(x => !x.IsProcessed).ToArray());

    public Task<long> GetMaxIdAsync() => Task.FromResult(_events.Count == 0 ? 0 : _events.Keys.Max());

    public Task AddRangeAsync(IEnumerable<NoteEvent> events)
    {
        foreach (var rawEvent in events) _events.Add(rawEvent.Id, rawEvent);
        return Task.CompletedTask;
    }

    // Nothing to write: AddRangeAsync already holds the events.
    public Task SaveChangesAsync() => Task.CompletedTask;
}
