/*
 * Declares loss-event operations: a paged, filtered and sorted search, several LossEventInfo
 * lookups, add, modify and delete, a deletability check, and queries for loss-event types by
 * company or user.
 */
using Fenrerix.Client.Shared;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;
using Fenrerix.Shared;
using System.Net.Http.Json;

namespace Fenrerix.Client.Services;

public interface ILossEventService
{
    /// <summary>
    /// Each filter is a separate argument, and page with pageSize selects the slice returned in the
    /// PagingResponse.
    /// </summary>
    Task<PagingResponse<LossEventModel>> GetLossEventsAsync(string searchTerm, string zipCode, IList<string> lossEventTypes, string orderBy, bool orderDesc, int pageSize, int page);
    Task<IEnumerable<LossEventInfo>> GetLossEventsInfosAsync();
    Task<IEnumerable<LossEventInfo>> GetAllCurrentLossEventsInfosAsync();
    Task<LossEventInfo> GetLossEventsInfoAsync(Guid lossEventId);
    Task Modify(LossEventModel lossEvent);
    Task Delete(Guid lossEventId);
    Task Add(LossEventModel lossEvent);
    Task<IList<LossEventType>> GetCaseWorkerLossEventTypesForCompany(Guid insuranceCompanyId);
    Task<bool> IsDeletable(Guid lossEventId);
    Task<IEnumerable<LossEventType>> GetManageableLossEventTypes();
    Task<IEnumerable<LossEventType>> GetReadableLossEventTypes();
}
