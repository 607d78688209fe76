/*
 * Client-side contract for case file operations: filtered and paged listing, filter counts and CSV
 * exports, creation either directly or through the wizard, lookup by case number, status queries
 * and historic snapshots. The list, count and both CSV methods take the same twelve filter
 * arguments in the same order, so one set of search parameters can feed each of them. It also
 * carries add and remove methods for CaseFileChangeHandler subscribers, next to
 * NotifyChangedAsync.
 */
using Fenrerix.Client.Shared;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;
using Fenrerix.Shared;
using System.Collections.ObjectModel;
using System.Net.Http.Json;

namespace Fenrerix.Client.Services;

public interface ICaseFileService
{
    /// <summary>
    /// Nullable arguments let a caller leave a filter out. Only this method adds orderBy, orderDesc
    /// and page on top of the twelve shared filters.
    /// </summary>
    Task<PagingResponse<CaseFileListItemInfo>?> GetCaseFilesAsync(IList<string>? searchTerms, IList<string>? lossEventTypes, IList<string>? lossEvents, IList<string>? damageTypes, IList<string>? insuranceCompanies, IList<string>? myCases, int? myCasesDeadline, IList<string>? flows, IList<string>? caseworkers, IList<string>? localAssessors, IList<string>? statusMessages, IList<string>? caseStatuses, string? orderBy, bool? orderDesc, int? page);
    Task<bool> HasAccessToAnyCaseFile();
    Task<Dictionary<string, int>?> GetFilterCounts(IList<string>? searchTerms, IList<string>? lossEventTypes, IList<string>? lossEvents, IList<string>? damageTypes, IList<string>? insuranceCompanies, IList<string>? myCases, int? myCasesDeadline, IList<string>? flows, IList<string>? caseworkers, IList<string>? localAssessors, IList<string>? statusMessages, IList<string>? caseStatuses);
    Task<CaseFileModel?> CreateCaseFile(CaseFileInitialModel model);
    Task<string?> CreateWizardCaseFileAsync(CaseFileWizardModel model);
    Task<CaseFileModel?> GetCaseFileByCaseNumber(string caseFileNumber);
    Task NotifyChangedAsync();
    void AddCaseFileChangedSubscriber(CaseFileChangeHandler handler);
    void RemoveCaseFileChangedSubscriber(CaseFileChangeHandler handler);
    Task<CaseFileStatusInfo?> GetStatusAsync(Guid caseFileId);
    Task<CaseFileDamageTypeStatusInfo?> GetDamageTypeStatusAsync(Guid caseFileId, DamageType damageType);
    /// <summary>
    /// Unlike most getters here, its result type is not nullable.
    /// </summary>
    Task<CaseFileModel> GetHistoricCaseFileAsync(Guid caseFileId, long utcPointInTime);
    Task<IEnumerable<TimelineEntryModel>?> GetHistoricCaseCardsAsync(Guid caseFileId);
    Task<IEnumerable<TimelineEntryModel>?> GetHistoricCaseCardsByCaseCardIdAsync(Guid caseFileId, Guid caseCardId);
    Task<IEnumerable<CategoryStatusInfo>?> GetExpenseCategoryTotalsAsync(Guid caseFileId, Guid damageAssessmentCaseCardId);
    /// <summary>
    /// Both exports return CSV text as a nullable string and take the filters but no sort or paging
    /// arguments.
    /// </summary>
    Task<string?> GetCaseFilesAsCsv(IList<string>? searchTerms, IList<string>? lossEventTypes, IList<string>? lossEvents, IList<string>? damageTypes, IList<string>? insuranceCompanies, IList<string>? myCases, int? myCasesDeadline, IList<string>? flows, IList<string>? caseworkers, IList<string>? localAssessors, IList<string>? statusMessages, IList<string>? caseStatuses);
    Task<string?> GetCaseFileDamageTypesAsCsv(IList<string>? searchTerms, IList<string>? lossEventTypes, IList<string>? lossEvents, IList<string>? damageTypes, IList<string>? insuranceCompanies, IList<string>? myCases, int? myCasesDeadline, IList<string>? flows, IList<string>? caseworkers, IList<string>? localAssessors, IList<string>? statusMessages, IList<string>? caseStatuses);
}
