/*
 * Holds an event's id, business and stream ids, type, creation time and typed payload, and copies
 * them into another message type.
 */
namespace Melrinix.X.Reed;

public class BaseMessage<T> where T : class, new()
{
    public int Id { get; set; }
    public Guid BusinessId { get; set; }
    public Guid StreamId { get; set; }
    public string Type { get; set; } = string.Empty;
    public DateTimeOffset CreatedAt { get; set; }
    public T Data { get; set; } = new T();

    public virtual TRequest GetRequest<TRequest, TRequestData>() where TRequest : BaseMessage<TRequestData>, new()
        where TRequestData : class, new()
    {
        var request = new TRequest
        {
            BusinessId = BusinessId,
            StreamId = StreamId,
            Data = Data as TRequestData ?? new TRequestData()
        };
        request.CreatedAt = CreatedAt;
        request.Id = Id;
        request.Type = Type;

        return request;
    }
}
