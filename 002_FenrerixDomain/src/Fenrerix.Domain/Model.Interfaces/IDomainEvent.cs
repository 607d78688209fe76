namespace Fenrerix.Domain;

/// <summary>
/// Something that happened in the domain, handed to the <see cref="IDomainEventHandler"/> when the events are dispatched.
/// </summary>
public interface IDomainEvent
{
}
