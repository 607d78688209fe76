/*
 * Client for the checklist endpoints under api/checklists. GetAllAsync deserializes the full item
 * list. AddAsync posts one item and DeleteAsync removes one by id, each passing its response to
 * SytenexEnsureSuccessStatusCode.
 */
using Fenrerix.Client.Shared;
using Fenrerix.Models;
using System.Net.Http.Json;

namespace Fenrerix.Client.Services;

public class ChecklistService : IChecklistService
{
    private readonly HttpClient _httpClient;

    public ChecklistService(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    public async Task<IEnumerable<ChecklistItemModel>?> GetAllAsync()
    {
        var result = await _httpClient.GetFromJsonAsync<IEnumerable<ChecklistItemModel>>("api/checklists");
        return result;
    }

    public async Task AddAsync(ChecklistItemModel itemModel)
    {
        var result = await _httpClient.PostAsJsonAsync($"api/checklists", itemModel);
        result.SytenexEnsureSuccessStatusCode();
    }

    public async Task DeleteAsync(Guid itemId)
    {
        // The "D" format puts the id in the path as 32 hex digits in hyphenated groups.
        var result = await _httpClient.DeleteAsync($"api/checklists/{itemId:D}");
        result.SytenexEnsureSuccessStatusCode();
    }
}
