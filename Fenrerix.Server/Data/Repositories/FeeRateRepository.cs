/*
 * Exposes fee rates as a query and stages additions and removals for the caller to save.
 */
using Fenrerix.Data.Repositories;
using Fenrerix.Domain;

namespace Fenrerix.Server.Data;

public class FeeRateRepository(FenrerixDbContext db) : IFeeRateRepository
{
    public IQueryable<FeeRate> All => db.FeeRates;

    public void Add(FeeRate feeRate) => db.FeeRates.Add(feeRate);

    public void Remove(FeeRate feeRate) => db.FeeRates.Remove(feeRate);
}
