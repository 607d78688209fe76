/*
 * Wraps the loss event HTTP API. It covers a paged and filtered search, info lookups, create,
 * update and delete, a deletability check, and the loss event types the user may caseworker,
 * manage or read. Writes pass the response to SytenexEnsureSuccessStatusCode. Reads return
 * whatever GetFromJsonAsync deserializes, which is null when the body is JSON null.
 */
using Fenrerix.Client.Shared;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;
using Fenrerix.Shared;
using System.Net.Http.Json;

namespace Fenrerix.Client.Services;

public class LossEventService(HttpClient httpClient) : ILossEventService
{
    private readonly HttpClient _httpClient = httpClient;

    public async Task<PagingResponse<LossEventModel>> GetLossEventsAsync(string searchTerm, string zipCode, IList<string> lossEventTypes, string orderBy, bool orderDesc, int pageSize, int page)
    {
        // Every filter goes to QueryHelper.BuildRequestUri as a named query parameter.
        // lossEventTypes is flattened to one comma-separated value: "A" and "B" become "A,B", and
        // an empty list gives an empty string. A null list makes string.Join throw
        // ArgumentNullException.
        string requestUri = QueryHelper.BuildRequestUri(baseUri: "api/LossEvents", queryParams: new Dictionary<string, object>
            {
                { "pageNumber", page },
                { "pageSize", pageSize },
                { "searchTerm", searchTerm },
                { "zipCode", zipCode },
                { "lossEventTypes", string.Join(",", lossEventTypes) },
                { "orderBy", orderBy },
                { "orderDesc", orderDesc }
            });
        return await _httpClient.GetFromJsonAsync<PagingResponse<LossEventModel>>(requestUri);
    }

    public async Task<IEnumerable<LossEventInfo>> GetLossEventsInfosAsync()
        => await _httpClient.GetFromJsonAsync<IEnumerable<LossEventInfo>>("api/LossEvents/Infos/");

    public async Task<IEnumerable<LossEventInfo>> GetAllCurrentLossEventsInfosAsync()
        => await _httpClient.GetFromJsonAsync<IEnumerable<LossEventInfo>>("api/LossEvents/CurrentInfos/");

    public async Task<LossEventInfo> GetLossEventsInfoAsync(Guid lossEventId)
        => await _httpClient.GetFromJsonAsync<LossEventInfo>($"api/LossEvents/Infos/{lossEventId}");

    /// <summary>
    /// The id in the route comes from the model, so it must be set to the entity being updated.
    /// </summary>
    public async Task Modify(LossEventModel lossEvent)
        => (await _httpClient.PutAsJsonAsync($"api/LossEvents/{lossEvent.LossEventId}", lossEvent))
        .SytenexEnsureSuccessStatusCode();

    public async Task Delete(Guid lossEventId)
        => (await _httpClient.DeleteAsync($"api/LossEvents/{lossEventId}"))
        .SytenexEnsureSuccessStatusCode();

    public async Task Add(LossEventModel lossEvent)
        => (await _httpClient.PostAsJsonAsync("api/LossEvents/", lossEvent))
        .SytenexEnsureSuccessStatusCode();

    public async Task<IList<LossEventType>> GetCaseWorkerLossEventTypesForCompany(Guid insuranceCompanyId)
        => await _httpClient.GetFromJsonAsync<IList<LossEventType>>($"api/LossEvents/caseworkerLossEventTypes/{insuranceCompanyId}");

    /// <summary>
    /// Can be checked before Delete; the answer is read as a bare JSON boolean.
    /// </summary>
    public async Task<bool> IsDeletable(Guid lossEventId)
        => await _httpClient.GetFromJsonAsync<bool>($"api/LossEvents/isDeletable/{lossEventId}");

    public async Task<IEnumerable<LossEventType>> GetManageableLossEventTypes()
        => await _httpClient.GetFromJsonAsync<IEnumerable<LossEventType>>($"api/LossEvents/manageableLossEventTypes");

    public async Task<IEnumerable<LossEventType>> GetReadableLossEventTypes()
        => await _httpClient.GetFromJsonAsync<IEnumerable<LossEventType>>($"api/LossEvents/readableLossEventTypes");
}
