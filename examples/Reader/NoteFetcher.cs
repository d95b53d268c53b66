using Melrinix.X.Reed;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Reader;

/// <summary>
/// The initial fetch of note events from the writer.
/// </summary>
public sealed class NoteFetcher(IServiceProvider serviceProvider, IConfiguration configuration,
    ILogger<InitialFetcher<NoteEvent>> logger) : InitialFetcher<NoteEvent>(serviceProvider, configuration, logger);
