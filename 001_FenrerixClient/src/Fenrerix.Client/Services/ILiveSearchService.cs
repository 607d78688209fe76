/*
 * Declares an accounting-overview lookup by case file and two ranked user-company searches driven
 * by a free-text term.
 */
using Fenrerix.Shared;
using System.Diagnostics;
using System.Net.Http.Json;

namespace Fenrerix.Client.Services;

public interface ILiveSearchService
{
    Task<AccountingOverviewInfo> GetAccountingAsync(Guid caseFileId);
    Task<IList<RankedUserCompanyInfo>> GetRankedAccessibleCaseworkers(string searchTerm);
    Task<IList<RankedUserCompanyInfo>> GetRankedAccessibleLocalAssessors(string searchTerm);
}
