/*
 * Declares access to damage types and their per-loss-event-type deductible settings. GetAll has
 * two overloads, so a bare GetAll() call binds to the parameterless one, not to the
 * optional-filter one.
 */
using Fenrerix.Domain.Core;
using Fenrerix.Shared;
using System.Net.Http.Json;

namespace Fenrerix.Client.Services;

public interface ILossEventTypeDamageTypeService
{
    Task<IList<DamageType>> GetLossEventTypeDamageTypes(LossEventType lossEventType, bool isInjuredParty = false);
    Task<IList<DamageType>> GetUserLossEventTypeDamageTypes();
    Task<IEnumerable<LossEventTypeDamageTypeModel>> GetAll(LossEventType? filterLossEventType = null);
    Task<IEnumerable<LossEventTypeDamageTypeModel>> GetAll();
    Task Modify(LossEventTypeDamageTypeModel model);
}
