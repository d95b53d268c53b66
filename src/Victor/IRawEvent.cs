namespace Melrinix.X.Victor;

/// <summary>
/// An event as stored and fetched before it is processed; Id orders and de-duplicates events.
/// </summary>
public interface IRawEvent
{
    long Id { get; }
}
