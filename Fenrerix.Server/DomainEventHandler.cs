using Fenrerix.Domain;

namespace Fenrerix.Server;

/// <summary>
/// Takes the domain events that the domain's DomainEventService dispatches.
/// </summary>
public class DomainEventHandler(ILogger<DomainEventHandler> logger) : IDomainEventHandler
{
    public Task HandleAsync(IDomainEvent domainEvent)
    {
        logger.LogInformation("Domain event {Event}", domainEvent.GetType().Name);
        return Task.CompletedTask;
    }
}
