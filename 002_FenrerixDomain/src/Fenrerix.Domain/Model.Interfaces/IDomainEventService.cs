/*
 * Enqueue collects domain events, and DispatchAllEvents sends everything queued so far.
 */
using System.Threading.Tasks;

namespace Fenrerix.Domain;

public interface IDomainEventService
{
    void Enqueue(IDomainEvent domainEvent);
    Task DispatchAllEvents();
}
