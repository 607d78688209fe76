/*
 * Wraps the case-file HTTP API for the client. Each method builds a relative URL, sends it through
 * the injected HttpClient, and returns deserialized JSON, a raw string or nothing. The list,
 * CSV-export and filter-count calls share one set of query parameters: each filter list is
 * comma-joined under a fixed key, and the optional deadline is added only when it is set. The
 * service also keeps an in-memory list of change handlers. CreateCaseFile calls NotifyChangedAsync
 * after a successful POST, and that method awaits each subscribed handler in turn.
 */
using Fenrerix.Client.Shared;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;
using Fenrerix.Shared;
using System.Collections.ObjectModel;
using System.Net.Http.Json;

namespace Fenrerix.Client.Services;

public class CaseFileService : ICaseFileService
{
    private readonly HttpClient _httpClient;
    /// <summary>
    /// Subscribers awaited by NotifyChangedAsync. Adding the same handler twice makes it run twice
    /// per notification, and one Remove call takes out only the first match.
    /// </summary>
    private Collection<CaseFileChangeHandler> CaseFileChangeHandlers = new();

    public CaseFileService(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    /// <summary>
    /// Fetches one page of the filtered case-file list by adding paging and ordering keys to the
    /// shared filter parameters. GetFromJsonAsync throws on a non-success status instead of
    /// returning null.
    /// </summary>
    public async Task<PagingResponse<CaseFileListItemInfo>?> GetCaseFilesAsync(
        IList<string>? searchTerms,
        IList<string>? lossEventTypes,
        IList<string>? lossEvents,
        IList<string>? damageTypes,
        IList<string>? insuranceCompanies,
        IList<string>? myCases,
        int? myCasesDeadline,
        IList<string>? flows,
        IList<string>? caseworkers,
        IList<string>? localAssessors,
        IList<string>? statusMessages,
        IList<string>? caseStatuses,
        string? orderBy,
        bool? orderDesc,
        int? page)
    {
        var dict = CreateSearchParameterDictionary(searchTerms, lossEventTypes, lossEvents, damageTypes,
            insuranceCompanies, myCases, myCasesDeadline, flows, caseworkers, localAssessors, statusMessages, caseStatuses);

        // A missing page number means the first page, so the server always receives a pageNumber.
        dict["pageNumber"] = page ?? 1;
        // orderBy and orderDesc are stored even when null; QueryHelper decides how a null value
        // appears in the URL.
        dict["orderBy"] = orderBy;
        dict["orderDesc"] = orderDesc;

        var requestUri = QueryHelper.BuildRequestUri("api/CaseFiles/", dict);

        var result = await _httpClient.GetFromJsonAsync<PagingResponse<CaseFileListItemInfo>>(requestUri);
        return result;
    }

    /// <summary>
    /// Turns each filter list into one comma-separated string, so ["fire","water"] becomes
    /// "fire,water" and an empty list becomes "". The same dictionary drives the paged list and
    /// both CSV exports, so they filter identically.
    /// </summary>
    public static Dictionary<string, object?> CreateSearchParameterDictionary(IList<string>? searchTerms, IList<string>? lossEventTypes,
        IList<string>? lossEvents, IList<string>? damageTypes, IList<string>? insuranceCompanies, IList<string>? myCases, int? myCasesDeadline,
        IList<string>? flows, IList<string>? caseworkers, IList<string>? localAssessors, IList<string>? statusMessages, IList<string>? caseStatuses)
    {
        var dict = new Dictionary<string, object?>
        {
            ["searchTerms"] = string.Join(",", searchTerms!),
            ["lossEventTypes"] = string.Join(",", lossEventTypes!),
            ["lossEvents"] = string.Join(",", lossEvents!),
            ["damageTypes"] = string.Join(",", damageTypes!),
            ["insuranceCompanies"] = string.Join(",", insuranceCompanies!),
            ["flows"] = string.Join(",", flows!),
            ["myCases"] = string.Join(",", myCases!),
            ["caseworkers"] = string.Join(",", caseworkers!),
            ["localAssessors"] = string.Join(",", localAssessors!),
            ["statusMessages"] = string.Join(",", statusMessages!),
            ["caseStatuses"] = string.Join(",", caseStatuses!),
        };

        // The key is left out entirely when there is no deadline, rather than sent empty.
        if (myCasesDeadline.HasValue)
        {
            dict["myCasesDeadline"] = myCasesDeadline;
        }

        return dict;
    }

    /// <summary>
    /// Asks the server whether the current user can see at least one case file. A non-success
    /// status makes GetFromJsonAsync throw.
    /// </summary>
    public async Task<bool> HasAccessToAnyCaseFile()
    {
        var requestUri = "api/CaseFiles/HasAccessToAnyCaseFile";
        var result = await _httpClient.GetFromJsonAsync<bool>(requestUri);
        return result;
    }

    public async Task<Dictionary<string, int>?> GetFilterCounts(
        IList<string>? searchTerms,
        IList<string>? lossEventTypes,
        IList<string>? lossEvents,
        IList<string>? damageTypes,
        IList<string>? insuranceCompanies,
        IList<string>? myCases,
        int? myCasesDeadline,
        IList<string>? flows,
        IList<string>? caseworkers,
        IList<string>? localAssessors,
        IList<string>? statusMessages,
        IList<string>? caseStatuses)
    {
        // Builds the same keys and the same deadline rule as CreateSearchParameterDictionary, but
        // without paging or ordering, because the counts cover the whole filtered set.
        var dict = new Dictionary<string, object?>
        {
            ["searchTerms"] = string.Join(",", searchTerms!),
            ["lossEventTypes"] = string.Join(",", lossEventTypes!),
            ["lossEvents"] = string.Join(",", lossEvents!),
            ["damageTypes"] = string.Join(",", damageTypes!),
            ["insuranceCompanies"] = string.Join(",", insuranceCompanies!),
            ["flows"] = string.Join(",", flows!),
            ["myCases"] = string.Join(",", myCases!),
            ["caseworkers"] = string.Join(",", caseworkers!),
            ["localAssessors"] = string.Join(",", localAssessors!),
            ["statusMessages"] = string.Join(",", statusMessages!),
            ["caseStatuses"] = string.Join(",", caseStatuses!),
        };

        if (myCasesDeadline.HasValue)
        {
            dict["myCasesDeadline"] = myCasesDeadline;
        }

        var requestUri = QueryHelper.BuildRequestUri("api/CaseFiles/filterCounts", dict);
        try
        {
            var result = await _httpClient.GetFromJsonAsync<Dictionary<string, int>>(requestUri);
            return result;
        }
        catch (Exception)
        {
            return [];
        }
    }

    /// <summary>
    /// Posts the initial model and returns the created case file from the response body.
    /// </summary>
    public async Task<CaseFileModel?> CreateCaseFile(CaseFileInitialModel model)
    {
        var response = await _httpClient.PostAsJsonAsync("api/CaseFiles", model);
        // The body is read only after the status has been passed through this check.
        response.SytenexEnsureSuccessStatusCode();
        var responseCaseFile = await response.Content.ReadFromJsonAsync<CaseFileModel>();

        // Subscribers hear about the new case only after its response has been read, so the server
        // already holds the case when they refresh.
        await NotifyChangedAsync();

        return responseCaseFile!;
    }

    /// <summary>
    /// Returns the response body as a plain string rather than deserializing it as JSON.
    /// </summary>
    public async Task<string?> CreateWizardCaseFileAsync(CaseFileWizardModel model)
    {
        var response = await _httpClient.PostAsJsonAsync("api/CaseFiles/CreateCase", model);
        response.SytenexEnsureSuccessStatusCode();
        return await response.Content.ReadAsStringAsync();
    }

    public async Task<CaseFileModel?> GetCaseFileByCaseNumber(string caseFileNumber)
    {
        return await _httpClient.GetFromJsonAsync<CaseFileModel>($"api/CaseFiles/ByCaseNumber/{caseFileNumber}");
    }

    /// <summary>
    /// Awaits each handler one after another with a fresh notification object. An exception from
    /// one handler stops the handlers after it.
    /// </summary>
    public async Task NotifyChangedAsync()
    {
        // Iterating a copy lets a handler subscribe or unsubscribe during notification without
        // changing the collection being enumerated.
        foreach (var caseFileChangeHandler in CaseFileChangeHandlers.ToList())
        {
            await caseFileChangeHandler(new CaseFileChangeNotification());
        }
    }

    public void AddCaseFileChangedSubscriber(CaseFileChangeHandler handler)
    {
        CaseFileChangeHandlers.Add(handler);
    }

    public void RemoveCaseFileChangedSubscriber(CaseFileChangeHandler handler)
    {
        CaseFileChangeHandlers.Remove(handler);
    }

    public async Task<CaseFileStatusInfo?> GetStatusAsync(Guid caseFileId)
    {
        var result = await _httpClient.GetFromJsonAsync<CaseFileStatusInfo>($"api/CaseFiles/{caseFileId}/Status/");
        return result;
    }

    public async Task<CaseFileDamageTypeStatusInfo?> GetDamageTypeStatusAsync(Guid caseFileId, DamageType damageType)
    {
        var response = await _httpClient.GetFromJsonAsync<CaseFileDamageTypeStatusInfo>($"api/CaseFiles/{caseFileId}/{damageType}/DamageTypeStatus/");
        return response;
    }

    /// <summary>
    /// The point in time goes into the URL path as the raw number given.
    /// </summary>
    public async Task<CaseFileModel> GetHistoricCaseFileAsync(Guid caseFileId, long utcPointInTime)
    {
        var response = await _httpClient.GetFromJsonAsync<CaseFileModel>($"api/HistoricCaseFiles/{caseFileId}/{utcPointInTime}");

        return response!;
    }

    public async Task<IEnumerable<TimelineEntryModel>?> GetHistoricCaseCardsAsync(Guid caseFileId)
    {
        var response = await _httpClient.GetFromJsonAsync<IEnumerable<TimelineEntryModel>>($"api/HistoricCaseFiles/{caseFileId}");

        return response;
    }

    public async Task<IEnumerable<TimelineEntryModel>?> GetHistoricCaseCardsByCaseCardIdAsync(Guid caseFileId, Guid caseCardId)
    {
        var response = await _httpClient.GetFromJsonAsync<IEnumerable<TimelineEntryModel>>($"api/HistoricCaseFiles/{caseFileId}/{caseCardId}");

        return response;
    }

    public async Task<IEnumerable<CategoryStatusInfo>?> GetExpenseCategoryTotalsAsync(Guid caseFileId, Guid damageAssessmentCaseCardId)
    {
        // Unlike the GetFromJsonAsync calls, this sends a plain GET and checks the status
        // explicitly before reading the body.
        var response = await _httpClient.GetAsync($"api/CaseFiles/{caseFileId}/DamageAssessment/{damageAssessmentCaseCardId}/CategoryTotals");
        // A non-success status throws HttpRequestException here, so the body is never read for an
        // error response.
        response.EnsureSuccessStatusCode();
        var categoryTotals = await response.Content.ReadFromJsonAsync<IEnumerable<CategoryStatusInfo>>();
        return categoryTotals;
    }

    /// <summary>
    /// Exports the filtered case files as CSV text. Only the filter parameters are sent, with no
    /// page or ordering keys. GetStringAsync throws on a non-success status.
    /// </summary>
    public async Task<string?> GetCaseFilesAsCsv(IList<string>? searchTerms, IList<string>? lossEventTypes,
        IList<string>? lossEvents, IList<string>? damageTypes, IList<string>? insuranceCompanies, IList<string>? myCases,
        int? myCasesDeadline, IList<string>? flows, IList<string>? caseworkers, IList<string>? localAssessors, IList<string>? statusMessages, IList<string>? caseStatuses)
    {
        var dict = CreateSearchParameterDictionary(searchTerms, lossEventTypes, lossEvents, damageTypes,
            insuranceCompanies, myCases, myCasesDeadline, flows, caseworkers, localAssessors, statusMessages, caseStatuses);

        var requestUri = QueryHelper.BuildRequestUri("api/casefiles/export", dict);
        var result = await _httpClient.GetStringAsync(requestUri);
        return result;
    }

    /// <summary>
    /// Same filters and behaviour as GetCaseFilesAsCsv, sent to the damage-type export endpoint.
    /// </summary>
    public async Task<string?> GetCaseFileDamageTypesAsCsv(IList<string>? searchTerms, IList<string>? lossEventTypes,
        IList<string>? lossEvents, IList<string>? damageTypes, IList<string>? insuranceCompanies, IList<string>? myCases,
        int? myCasesDeadline, IList<string>? flows, IList<string>? caseworkers, IList<string>? localAssessors, IList<string>? statusMessages, IList<string>? caseStatuses)
    {
        var dict = CreateSearchParameterDictionary(searchTerms, lossEventTypes, lossEvents, damageTypes,
            insuranceCompanies, myCases, myCasesDeadline, flows, caseworkers, localAssessors, statusMessages, caseStatuses);

        var requestUri = QueryHelper.BuildRequestUri("api/casefiles/damagetypes/export", dict);
        var result = await _httpClient.GetStringAsync(requestUri);
        return result;
    }
}
