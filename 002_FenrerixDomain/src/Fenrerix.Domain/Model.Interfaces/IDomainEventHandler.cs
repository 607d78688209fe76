/*
 * Handles a single domain event asynchronously.
 */
using System.Threading.Tasks;

namespace Fenrerix.Domain;

public interface IDomainEventHandler
{
    Task HandleAsync(IDomainEvent domainEvent);
}
