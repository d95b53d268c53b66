namespace Reader;

/// <summary>
/// The data that a note event carries.
/// </summary>
public class Note
{
    public string Text { get; set; } = string.Empty;
}
