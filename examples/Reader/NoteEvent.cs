using Melrinix.X.Reed;
using Melrinix.X.Victor;

namespace Reader;

/// <summary>
/// A raw event of the writer; its Id is the envelope's.
/// </summary>
public class NoteEvent : BaseMessage<Note>, IRawEvent
{
    long IRawEvent.Id => Id;

    public bool IsProcessed { get; set; }
}
