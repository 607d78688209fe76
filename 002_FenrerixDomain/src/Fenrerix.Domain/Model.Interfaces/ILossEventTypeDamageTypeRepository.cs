/*
 * Query over the pairings of loss event types with damage types.
 */
using System.Linq;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain;

public interface ILossEventTypeDamageTypeRepository
{
    IQueryable<LossEventTypeDamageType> GetAll();
}
