/*
 * Sends representative-invitation actions to the server. Resending also tells the case-file
 * service that data changed, so views depending on it can reload; confirming does not.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Fenrerix.Client.Services;

namespace Fenrerix.Client.Services;

public class RepresentativeService : IRepresentativeService
{
    private readonly HttpClient _httpClient;
    private readonly ICaseFileService _caseFileService;

    public RepresentativeService(HttpClient httpClient, ICaseFileService caseFileService)
    {
        _httpClient = httpClient;
        _caseFileService = caseFileService;
    }


    public async Task ResendInvitation(Guid caseFileId, Guid representativeCardId)
    {
        // The "D" format puts each Guid in the path as hyphenated hex.
        var response = await _httpClient.PostAsync($"api/invitations/representative/{caseFileId:D}/{representativeCardId:D}/resend", null);
        response.SytenexEnsureSuccessStatusCode();
        // Runs only after the status check returns, so a failed resend triggers no refresh.
        await _caseFileService.NotifyChangedAsync();
    }

    public async Task ConfirmInvitation(string caseFileNumber, string token)
    {
        // The token is escaped so characters such as + or & survive in the query string.
        var uri = $"api/Invitations/representative/{caseFileNumber}/confirm?token={Uri.EscapeDataString(token)}";
        var response = await _httpClient.PostAsync(uri, null);
        response.SytenexEnsureSuccessStatusCode();
    }
}
