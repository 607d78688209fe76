/*
 * Calls the invitation HTTP API to list invitations page by page, create, delete and resend them,
 * and confirm one with a CVR and token. Confirmation is the only write here that reads a model
 * back.
 */
using Fenrerix.Models;
using Fenrerix.Shared;
using System.Net.Http.Json;

namespace Fenrerix.Client.Services;

public class InvitationService(HttpClient httpClient)
    : IInvitationService
{
    private readonly HttpClient _httpClient = httpClient;

    public async Task<(IList<InvitationModel> Entities, PaginationModel Pagination)> GetAsync(string requestUri)
    {
        // A null requestUri falls back to the base listing route with no query parameters.
        PagingResponse<InvitationModel> response = await _httpClient.GetFromJsonAsync<PagingResponse<InvitationModel>>(requestUri ?? "api/Invitations");
        return (response.Items, response.Pagination);
    }

    public async Task CreateInvitation(InvitationModel InvitationModel)
    {
        string url = $"api/Invitations";
        (await _httpClient.PostAsJsonAsync(url, InvitationModel))
            .SytenexEnsureSuccessStatusCode();
    }

    public async Task RemoveInvitation(Guid InvitationId)
    {
        string url = $"api/Invitations/{InvitationId}";
        (await _httpClient.DeleteAsync(url))
            .SytenexEnsureSuccessStatusCode();
    }

    public async Task<InvitationModel> ConfirmInvitation(string cvr, string token)
    {
        // The token is escaped because it goes into the query string, while the CVR goes into the
        // path as given. The POST has no body.
        HttpResponseMessage response = await _httpClient.PostAsync("api/Invitations/" + cvr + "/confirm?token=" + Uri.EscapeDataString(token), null);
        // The status is checked before the body is read, so a failed confirmation throws instead
        // of returning a deserialized model.
        response.SytenexEnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<InvitationModel>();
    }

    public async Task ResendInvitation(Guid InvitationId) => (await _httpClient.PostAsync($"api/Invitations/{InvitationId}/resend", null))
        .SytenexEnsureSuccessStatusCode();
}
