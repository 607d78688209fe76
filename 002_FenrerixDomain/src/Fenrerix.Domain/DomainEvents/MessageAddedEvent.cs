/*
 * Domain event that hands a newly added Message to handlers.
 */
namespace Fenrerix.Domain.DomainEvents;

public class MessageAddedEvent : IDomainEvent
{
    public Message Message { get; }
    
    public MessageAddedEvent(Message message)
    {
        Message = message;
    }
}
