namespace Melrinix.X.Victor;

/// <summary>
/// Named application state: Set stores the value and hands it to every subscriber of that name; Get
/// gives default where nothing was set.
/// </summary>
public interface IAppState
{
    void Subscribe<T>(string name, Action<T> action);

    T? Get<T>(string name);

    void Set<T>(string name, T value);
}
