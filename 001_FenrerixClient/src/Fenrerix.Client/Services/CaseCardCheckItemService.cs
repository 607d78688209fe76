/*
 * Reads and updates the check items of a case card through JSON calls on an injected HttpClient.
 */
using Fenrerix.Models;
using System.Net.Http.Json;
using Fenrerix.Domain.Core;

namespace Fenrerix.Client.Services
{
    public class CaseCardCheckItemService : ICaseCardCheckItemService
    {
        private readonly HttpClient _httpClient;

        public CaseCardCheckItemService(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public async Task<IList<CaseCardCheckItemModel>> GetByCaseCardId(Guid caseFileId, Guid caseCardId)
        {
            // Both ids go in the route in hyphenated "D" form.
            return await _httpClient.GetFromJsonAsync<IList<CaseCardCheckItemModel>>($"api/casecardcheckitems/{caseFileId:D}/{caseCardId:D}");
        }

        public async Task UpdateCaseCardCheckItemModel(CaseCardCheckItemModel itemModel)
        {
            // The PUT route has no ids, so the server must find the item from the model body.
            var response = await _httpClient.PutAsJsonAsync($"api/casecardcheckitems", itemModel);
            response.SytenexEnsureSuccessStatusCode();
        }
    }
}
