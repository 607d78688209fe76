/*
 * Query over fee rates, with single add and remove operations.
 */
using Fenrerix.Domain;
using System.Linq;

namespace Fenrerix.Data.Repositories;

public interface IFeeRateRepository
{
    IQueryable<FeeRate> All { get; }
    void Add(FeeRate feeRate);
    void Remove(FeeRate feeRate);
}
