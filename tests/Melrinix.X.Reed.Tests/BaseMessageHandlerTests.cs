namespace Melrinix.X.Reed.Tests;

public class BaseMessageHandlerTests
{
    public class Note { }

    private interface IHandler
    {
        Task Handle(Func<BaseMessage<Note>, Task> func);

        Task<string> Answer(Func<BaseMessage<Note>, Task<string>> func);
    }

    private sealed class PlainHandler(RecordingLogger logger) : BaseMessageHandler(logger), IHandler
    {
        public Task Handle(Func<BaseMessage<Note>, Task> func) =>
            PerformAsync<BaseMessage<Note>, Note>(func, new BaseMessage<Note>());

        public Task<string> Answer(Func<BaseMessage<Note>, Task<string>> func) =>
            PerformAsync<BaseMessage<Note>, Note, string>(func, new BaseMessage<Note>());
    }

    private sealed class TypedHandler(RecordingLogger logger)
        : BaseMessageHandler<BaseMessage<Note>, Note>(logger), IHandler
    {
        public Task Handle(Func<BaseMessage<Note>, Task> func) => PerformAsync(func, new BaseMessage<Note>());

        public Task<string> Answer(Func<BaseMessage<Note>, Task<string>> func) =>
            PerformAsync(func, new BaseMessage<Note>());
    }

    private static IHandler Create(bool typed, RecordingLogger logger) =>
        typed ? new TypedHandler(logger) : new PlainHandler(logger);

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task PerformAsync_LogsAroundTheCaller_AndReturnsTheResponse(bool typed)
    {
        var logger = new RecordingLogger();
        var handler = Create(typed, logger);

        await handler.Handle(_ => Task.CompletedTask);
        Assert.Equal("answer", await handler.Answer(_ => Task.FromResult("answer")));
        Assert.Equal(new[]
        {
            "Performing an operation Handle", "Performed an operation Handle",
            "Performing an operation Answer", "Performed an operation Answer"
        }, logger.Lines);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task PerformAsync_WhenFuncThrows_PassesTheExceptionOn_AndWritesNoLineAfter(bool typed)
    {
        var logger = new RecordingLogger();
        var handler = Create(typed, logger);

        await Assert.ThrowsAsync<TimeoutException>(() => handler.Handle(_ => throw new TimeoutException()));
        await Assert.ThrowsAsync<TimeoutException>(() => handler.Answer(_ => throw new TimeoutException()));
        Assert.Equal(new[] { "Performing an operation Handle", "Performing an operation Answer" }, logger.Lines);
    }
}
