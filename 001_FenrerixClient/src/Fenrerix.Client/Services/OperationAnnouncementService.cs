/*
 * Wraps the operation-announcement HTTP endpoints: two reads that differ only in URI (all versus
 * active), plus add, modify and delete. Each write checks the response status before returning.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Fenrerix.Models;

namespace Fenrerix.Client.Services;

public class OperationAnnouncementService : IOperationAnnouncementService
{
    private readonly HttpClient _httpClient;

    public OperationAnnouncementService(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    public async Task<IEnumerable<OperationAnnouncementModel>> GetAsync()
    { 
        // The JSON body is deserialized straight into the returned sequence.
        return await _httpClient.GetFromJsonAsync<IEnumerable<OperationAnnouncementModel>>("api/OperationAnnouncements/");
    }

    public async Task<IEnumerable<OperationAnnouncementModel>> GetActiveAsync()
    { 
        // Same shape as GetAsync; the "active" path segment decides which announcements the server
        // returns.
        return await _httpClient.GetFromJsonAsync<IEnumerable<OperationAnnouncementModel>>("api/OperationAnnouncements/active");
    }

    public async Task AddAsync(OperationAnnouncementModel operationAnnouncementModel)
    {
        var response = await _httpClient.PostAsJsonAsync<OperationAnnouncementModel>("api/OperationAnnouncements/", operationAnnouncementModel);
        response.SytenexEnsureSuccessStatusCode();
    }

    public async Task ModifyAsync(OperationAnnouncementModel operationAnnouncementModel)
    {
        // The target comes from the model's own Id, so the model must carry the Id of an existing
        // announcement.
        var response = await _httpClient.PutAsJsonAsync<OperationAnnouncementModel>($"api/OperationAnnouncements/{operationAnnouncementModel.Id}", operationAnnouncementModel);
        response.SytenexEnsureSuccessStatusCode();
    }
    
    public async Task DeleteAsync(Guid operationAnnouncementId)
    {
        // Deletion needs only the Id; no body is sent.
        var response = await _httpClient.DeleteAsync($"api/OperationAnnouncements/{operationAnnouncementId}");
        response.SytenexEnsureSuccessStatusCode();
    }
}
