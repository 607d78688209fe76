/*
 * Read-only query over which damage types belong to which loss event type.
 */
using Fenrerix.Domain;

namespace Fenrerix.Server.Data;

public class LossEventTypeDamageTypeRepository(FenrerixDbContext db) : ILossEventTypeDamageTypeRepository
{
    public IQueryable<LossEventTypeDamageType> GetAll() => db.LossEventTypeDamageTypes;
}
