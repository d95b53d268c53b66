/*
 * Checks that GetRequest copies every envelope field onto the request. Data should carry over by
 * reference only when the data type matches; otherwise the request gets a fresh default Data.
 */
namespace Melrinix.X.Reed.Tests;

public class BaseMessageTests
{
    public class Note { public string Text { get; set; } = ""; }

    public class Other { public string Text { get; set; } = ""; }

    /// <summary>
    /// Each field has a distinct value, so AssertEnvelope can tell whether each one was copied.
    /// </summary>
    private static readonly BaseMessage<Note> Message = new()
    {
        Id = 7, BusinessId = Guid.NewGuid(), StreamId = Guid.NewGuid(), Type = "noted",
        CreatedAt = DateTimeOffset.UnixEpoch, Data = new Note { Text = "hi" }
    };

    private static void AssertEnvelope<TData>(BaseMessage<TData> request) where TData : class, new()
    {
        Assert.Equal(7, request.Id);
        Assert.Equal(Message.BusinessId, request.BusinessId);
        Assert.Equal(Message.StreamId, request.StreamId);
        Assert.Equal("noted", request.Type);
        Assert.Equal(DateTimeOffset.UnixEpoch, request.CreatedAt);
    }

    [Fact]
    public void GetRequest_CopiesEnvelope_AndDataOnlyWhenItIsTheRequestType()
    {
        var same = Message.GetRequest<BaseMessage<Note>, Note>();
        var other = Message.GetRequest<BaseMessage<Other>, Other>();

        AssertEnvelope(same);
        AssertEnvelope(other);
        Assert.Same(Message.Data, same.Data);
        // Other gets no Text from the message; the empty string is its own initializer.
        Assert.Equal("", other.Data.Text);
    }
}
