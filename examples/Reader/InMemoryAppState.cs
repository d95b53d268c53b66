using Melrinix.X.Victor;

namespace Reader;

/// <summary>
/// Named state in memory: Set stores the value and calls each subscriber of that name with it.
/// </summary>
public sealed class InMemoryAppState : IAppState
{
    private readonly Dictionary<string, object?> _values = new();
    private readonly Dictionary<string, List<Delegate>> _subscribers = new();

    public void Subscribe<T>(string name, Action<T> action)
    {
        if (!_subscribers.TryGetValue(name, out var actions)) _subscribers[name] = actions = new();
        actions.Add(action);
    }

    public T? Get<T>(string name) => _values.TryGetValue(name, out var value) ? (T?)value : default;

    public void Set<T>(string name, T value)
    {
        _values[name] = value;
        if (!_subscribers.TryGetValue(name, out var actions)) return;
        foreach (var action in actions.ToArray()) ((Action<T>)action)(value);
    }
}
