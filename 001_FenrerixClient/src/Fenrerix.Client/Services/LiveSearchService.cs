/*
 * Reads accounting for a case file and runs live searches for caseworkers and local assessors.
 * Both searches pad their own duration, so a result is returned no sooner than about 500 ms after
 * the request started.
 */
using Fenrerix.Shared;
using System.Diagnostics;
using System.Net.Http.Json;

namespace Fenrerix.Client.Services;

public class LiveSearchService(HttpClient httpClient) : ILiveSearchService
{
    private readonly HttpClient _httpClient = httpClient;

    public async Task<AccountingOverviewInfo> GetAccountingAsync(Guid caseFileId)
    {
        // The D format gives the hyphenated 36-character form of the Guid.
        string url = $"api/accounting/{caseFileId:D}";
        return await _httpClient.GetFromJsonAsync<AccountingOverviewInfo>(url);
    }

    public async Task<IList<RankedUserCompanyInfo>> GetRankedAccessibleCaseworkers(string searchTerm)
    {
        // The stopwatch starts before the request, so the 500 ms floor counts network and
        // deserialization time.
        Stopwatch watch = Stopwatch.StartNew();
        string url = "api/livesearch/caseworkers/" + searchTerm;
        IList<RankedUserCompanyInfo> response = await _httpClient.GetFromJsonAsync<IList<RankedUserCompanyInfo>>(url);
        long elapsedTime = watch.ElapsedMilliseconds;
        // Example: a response after 120 ms adds a 380 ms delay, and one after 700 ms returns at
        // once. The difference here is between 1 and 500, so it always fits in an int.
        if (elapsedTime < 500)
        {
            await Task.Delay((int)(500 - elapsedTime));
        }
        return response;
    }

    public async Task<IList<RankedUserCompanyInfo>> GetRankedAccessibleLocalAssessors(string searchTerm)
    {
        Stopwatch watch = Stopwatch.StartNew();
        string url = "api/livesearch/localassessors/" + searchTerm;
        IList<RankedUserCompanyInfo> response = await _httpClient.GetFromJsonAsync<IList<RankedUserCompanyInfo>>(url);
        long elapsedTime = watch.ElapsedMilliseconds;
        // Same 500 ms padding as the caseworker search.
        if(elapsedTime < 500)
        {
            await Task.Delay((int)(500-elapsedTime));
        }
        return response;
    }
}
