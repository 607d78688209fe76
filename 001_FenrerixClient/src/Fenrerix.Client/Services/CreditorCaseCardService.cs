/*
 * Approves or deactivates a creditor case card by sending a PUT with no body, then tells the case
 * file service that data changed.
 */
using Fenrerix.Models.CaseCards;
using System;
using System.Net.Http;

namespace Fenrerix.Client.Services
{
    public class CreditorCaseCardService : ICreditorCaseCardController
    {
        private readonly HttpClient _httpClient;
        private readonly ICaseFileService _caseFileService;
        public CreditorCaseCardService(HttpClient httpClient, ICaseFileService caseFileService)
        {
            this._httpClient = httpClient;
            _caseFileService = caseFileService;
        }

        public async Task ApproveCreditor(Guid caseFileId, Guid caseCardId)
        {
            var response = await _httpClient.PutAsync($"api/CaseFiles/{caseFileId}/Creditor/{caseCardId}/approve", null);
            // If this check throws, NotifyChangedAsync below is skipped, so listeners are notified
            // only after a response that passed the check.
            response.SytenexEnsureSuccessStatusCode();
            await _caseFileService.NotifyChangedAsync();
        }

        public async Task DeactivateCreditor(Guid caseFileId, Guid caseCardId)
        {
            var response = await _httpClient.PutAsync($"api/CaseFiles/{caseFileId}/Creditor/{caseCardId}/deactivate", null);
            response.SytenexEnsureSuccessStatusCode();
            await _caseFileService.NotifyChangedAsync();
        }
    }
}
