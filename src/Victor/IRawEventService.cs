namespace Melrinix.X.Victor;

/// <summary>
/// Store of raw events, implemented by the library's caller.
/// </summary>
public interface IRawEventService<T> where T : class, IRawEvent
{
    Task<T[]> GetUnprocessedAsync();

    Task<long> GetMaxIdAsync();

    Task AddRangeAsync(IEnumerable<T> events);

    Task SaveChangesAsync();
}
