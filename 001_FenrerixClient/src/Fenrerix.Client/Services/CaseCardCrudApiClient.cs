/*
 * Gives one generic CRUD client for every case card type, sharing a single HttpClient and reaching
 * each type's endpoints through a route segment set at construction. Reads return deserialized
 * JSON. After each successful add, modify or delete, ICaseFileService.NotifyChangedAsync is
 * awaited so other views can react to the case file change.
 */
using System.Net.Http.Json;
using Fenrerix.Models.CaseCards;
using TimelineEntryModel = Fenrerix.Models.CaseCards.TimelineEntryModel;
using Fenrerix.Domain.Core;

namespace Fenrerix.Client.Services
{
    public class CaseCardCrudApiClient<T> : ICaseCardCrudApi<T>
        where T : CaseCardModel, new()
    {
        private readonly HttpClient _httpClient;
        private readonly ICaseFileService _caseFileService;
        /// <summary>
        /// Route segment that sits between the case file id and the card id, such as
        /// api/CaseFiles/{caseFileId}/{_url}/{caseCardId}.
        /// </summary>
        private readonly string _url;

        public CaseCardCrudApiClient(HttpClient httpClient, ICaseFileService caseFileService, string url)
        {
            _httpClient = httpClient;
            _caseFileService = caseFileService;
            _url = url;
        }

        public async Task<T> GetAsync(Guid caseFileId, Guid caseCardId)
        {
            return await _httpClient.GetFromJsonAsync<T>($"api/CaseFiles/{caseFileId:D}/{_url}/{caseCardId:D}");
        }
        
        
        public async Task<IEnumerable<TimelineEntryModel>> GetHistoryAsync(Guid caseFileId, Guid caseCardId)
        {
            // History comes from a separate HistoricCaseFiles root that does not use _url, so it
            // is the same for every card type.
            return await _httpClient.GetFromJsonAsync<IEnumerable<TimelineEntryModel>>($"api/HistoricCaseFiles/{caseFileId}/{caseCardId}");
        }  

        public async Task ModifyAsync(Guid caseFileId, T caseCardModel)
        {
            // The card id in the route comes from the model, so caseCardModel.CaseCardId must be
            // set before calling.
            var response = await _httpClient.PutAsJsonAsync($"api/CaseFiles/{caseFileId:D}/{_url}/{caseCardModel.CaseCardId:D}", caseCardModel);
            response.SytenexEnsureSuccessStatusCode();
            await _caseFileService.NotifyChangedAsync();
        }

        public async Task<Guid> AddAsync(Guid caseFileId, T caseCardModel)
        {
            var response = await _httpClient.PostAsJsonAsync($"api/CaseFiles/{caseFileId:D}/{_url}", caseCardModel);
            response.SytenexEnsureSuccessStatusCode();
            await _caseFileService.NotifyChangedAsync();
            // The new card's Guid is read from the body only after subscribers have been notified.
            return await response.Content.ReadFromJsonAsync<Guid>();
        }

        public async Task DeleteAsync(Guid caseFileId, Guid caseCardId)
        {
            var response = await _httpClient.DeleteAsync($"api/CaseFiles/{caseFileId:D}/{_url}/{caseCardId:D}");
            response.SytenexEnsureSuccessStatusCode();
            await _caseFileService.NotifyChangedAsync();
        }

        public async Task<IEnumerable<T>> GetAllAsync(Guid caseFileId)
        {
            return await _httpClient.GetFromJsonAsync<IEnumerable<T>>($"api/CaseFiles/{caseFileId:D}/{_url}");
        }


    }
}
