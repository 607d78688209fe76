/*
 * Registers DomainEventService as scoped, so each service scope gets its own event queue.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Fenrerix.Domain;

public static class DomainExtensions
{
    public static void AddFenrerixDomain(this IServiceCollection services)
    {
        services.AddScoped<IDomainEventService, DomainEventService>();
    }
}
