/*
 * Provides a query over tenants and nothing else.
 */
using System.Linq;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain;

public interface ITenantRepository
{
    IQueryable<Tenant> GetTenants();
}
