/*
 * Buffers domain events in a first-in, first-out queue and, when DispatchAllEvents is awaited,
 * passes them one at a time to the injected handler until the queue is empty. Events enqueued
 * during dispatch are handled too, since the loop rechecks the queue.
 */
namespace Fenrerix.Domain;

public class DomainEventService : IDomainEventService
{
    private readonly IDomainEventHandler _domainEventHandler;
    private readonly Queue<IDomainEvent> _events = new();

    public DomainEventService(IDomainEventHandler domainEventHandler)
    {
        _domainEventHandler = domainEventHandler;
    }

    public void Enqueue(IDomainEvent domainEvent)
    {
        _events.Enqueue(domainEvent);
    }

    public async Task DispatchAllEvents()
    {
        while (_events.Any())
        {
            await _domainEventHandler.HandleAsync(_events.Dequeue());
        }
    }
}
