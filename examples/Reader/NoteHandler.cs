using Melrinix.X.Reed;
using Microsoft.Extensions.Logging;

namespace Reader;

/// <summary>
/// Handles a note event by logging it.
/// </summary>
public sealed class NoteHandler(ILogger<NoteHandler> logger) : BaseMessageHandler<BaseMessage<Note>, Note>(logger)
{
    public Task HandleAsync(BaseMessage<Note> request) => PerformAsync(note =>
    {
        Logger.LogInformation("Event {Id} {Type}: {Text}", note.Id, note.Type, note.Data.Text);
        return Task.CompletedTask;
    }, request);
}
