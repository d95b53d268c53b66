/*
 * Checks the plain and the generic BaseMessageHandler through two wrappers with the same Handle
 * and Answer methods, against one expected log. The wrappers expect a Performing line before each
 * call and a Performed line only after the call completes. The caller's result should come back,
 * and its exception should pass on unchanged.
 */
namespace Melrinix.X.Reed.Tests;

public class BaseMessageHandlerTests
{
    public class Note { }

    private sealed class PlainHandler(RecordingLogger logger) : BaseMessageHandler(logger)
    {
        public Task Handle(Func<BaseMessage<Note>, Task> func) =>
            PerformAsync<BaseMessage<Note>, Note>(func, new BaseMessage<Note>());

        public Task<string> Answer(Func<BaseMessage<Note>, Task<string>> func) =>
            PerformAsync<BaseMessage<Note>, Note, string>(func, new BaseMessage<Note>());
    }

    private sealed class TypedHandler(RecordingLogger logger)
        : BaseMessageHandler<BaseMessage<Note>, Note>(logger)
    {
        public Task Handle(Func<BaseMessage<Note>, Task> func) => PerformAsync(func, new BaseMessage<Note>());

        public Task<string> Answer(Func<BaseMessage<Note>, Task<string>> func) =>
            PerformAsync(func, new BaseMessage<Note>());
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task PerformAsync_LogsAroundTheCaller_ReturnsTheResponse_AndPassesExceptionsOn(bool typed)
    {
        var logger = new RecordingLogger();
        var plain = new PlainHandler(logger);
        var generic = new TypedHandler(logger);
        // The theory runs once per wrapper, and the expected log is the same for both.
        Func<Func<BaseMessage<Note>, Task>, Task> handle = typed ? generic.Handle : plain.Handle;
        Func<Func<BaseMessage<Note>, Task<string>>, Task<string>> answer = typed ? generic.Answer : plain.Answer;

        await handle(_ => Task.CompletedTask);
        Assert.Equal("answer", await answer(_ => Task.FromResult("answer")));
        // A throwing caller should leave a Performing line with no Performed line, as the last two
        // expected lines show.
        await Assert.ThrowsAsync<TimeoutException>(() => handle(_ => throw new TimeoutException()));
        await Assert.ThrowsAsync<TimeoutException>(() => answer(_ => throw new TimeoutException()));

        // The name in each line is the wrapper method that called PerformAsync, Handle or Answer,
        // not the caller's lambda.
        Assert.Equal(new[]
        {
            "Performing an operation Handle", "Performed an operation Handle",
            "Performing an operation Answer", "Performed an operation Answer",
            "Performing an operation Handle", "Performing an operation Answer"
        }, logger.Lines);
    }
}
