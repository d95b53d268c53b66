/*
 * Wraps a handler's asynchronous work between two information log entries that name the calling
 * member. Two abstract bases offer the same helpers. The non-generic one takes the request types
 * on each call, while the generic one fixes them for the whole class. Each has one variant with no
 * result and one that returns a class result. The delegate runs once on the given request. If it
 * throws, the "Performed" entry is not written and the exception passes to the caller.
 */
using Microsoft.Extensions.Logging;

namespace Melrinix.X.Reed;

public abstract class BaseMessageHandler
{
    protected readonly ILogger Logger;

    protected BaseMessageHandler(ILogger logger)
    {
        Logger = logger;
    }

    /// <summary>
    /// When the caller passes nothing, the compiler fills callerName with the calling method's
    /// name, so each log line is labelled without the handler naming itself.
    /// </summary>
    protected async Task PerformAsync<TRequest, TRequestData>(
        Func<TRequest, Task> func, TRequest request,
        [System.Runtime.CompilerServices.CallerMemberName]
        string callerName = "")
        where TRequest : BaseMessage<TRequestData> where TRequestData : class, new()
    {
        Logger.LogInformation("Performing an operation {CallerName}", callerName);
        // ConfigureAwait(false) lets the second log entry and the return run without resuming on
        // the captured synchronization context.
        await func(request).ConfigureAwait(false);
        Logger.LogInformation("Performed an operation {CallerName}", callerName);
    }

    protected async Task<TResponse> PerformAsync<TRequest, TRequestData, TResponse>(
        Func<TRequest, Task<TResponse>> func, TRequest request,
        [System.Runtime.CompilerServices.CallerMemberName]
        string callerName = "")
        where TRequest : BaseMessage<TRequestData> where TRequestData : class, new()
        where TResponse : class
    {
        Logger.LogInformation("Performing an operation {CallerName}", callerName);
        var response = await func(request).ConfigureAwait(false);
        Logger.LogInformation("Performed an operation {CallerName}", callerName);

        return response;
    }
}

public abstract class BaseMessageHandler<TRequest, TRequestData>
    where TRequest : BaseMessage<TRequestData> where TRequestData : class, new()
{
    protected readonly ILogger Logger;

    protected BaseMessageHandler(ILogger logger)
    {
        Logger = logger;
    }

    protected async Task PerformAsync(
        Func<TRequest, Task> func, TRequest request,
        [System.Runtime.CompilerServices.CallerMemberName]
        string callerName = "")
    {
        Logger.LogInformation("Performing an operation {CallerName}", callerName);
        await func(request).ConfigureAwait(false);
        Logger.LogInformation("Performed an operation {CallerName}", callerName);
    }

    protected async Task<TResponse> PerformAsync<TResponse>(
        Func<TRequest, Task<TResponse>> func, TRequest request,
        [System.Runtime.CompilerServices.CallerMemberName]
        string callerName = "")
        where TResponse : class
    {
        Logger.LogInformation("Performing an operation {CallerName}", callerName);
        var response = await func(request).ConfigureAwait(false);
        Logger.LogInformation("Performed an operation {CallerName}", callerName);

        return response;
    }
}
