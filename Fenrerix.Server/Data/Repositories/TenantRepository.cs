/*
 * Exposes every tenant as a query that callers compose and run themselves.
 */
using Fenrerix.Domain;

namespace Fenrerix.Server.Data;

public class TenantRepository(FenrerixDbContext db) : ITenantRepository
{
    public IQueryable<Tenant> GetTenants() => db.Tenants;
}
