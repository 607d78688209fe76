/*
 * Reads which damage types apply to loss event types, either for one type or for the current user,
 * and reads or updates the mappings between the two. Null bodies are handled per method: the two
 * damage-type reads throw, and the GetAll reads fall back to an empty collection.
 */
using Fenrerix.Domain.Core;
using Fenrerix.Shared;
using System.Net.Http.Json;

namespace Fenrerix.Client.Services;

public class LossEventTypeDamageTypeService(HttpClient httpClient) : ILossEventTypeDamageTypeService
{
    private readonly HttpClient _httpClient = httpClient;

    public async Task<IList<DamageType>> GetLossEventTypeDamageTypes(LossEventType lossEventType, bool isInjuredParty = false)
    {
        // The enum goes into the path by its name, and the flag goes into the query as True or
        // False.
        IList<DamageType> result = await _httpClient.GetFromJsonAsync<IList<DamageType>>($"api/LossEventTypeDamageTypes/relevantDamageTypes/{lossEventType}?isInjuredParty={isInjuredParty}");
        // A JSON null body raises ArgumentOutOfRangeException that names the loss event type.
        return result ?? throw new ArgumentOutOfRangeException($"LossEventType {lossEventType} is not supported.");
    }

    public async Task<IList<DamageType>> GetUserLossEventTypeDamageTypes()
    {
        IList<DamageType> result = await _httpClient.GetFromJsonAsync<IList<DamageType>>($"api/LossEventTypeDamageTypes/userRelevantDamageTypes");
        return result ?? throw new SytenexClientException("GetUserLossEventTypeDamageTypes returned null");
    }

    /// <summary>
    /// A null filter interpolates as an empty string, giving ?lossEventType= with no value. A call
    /// with no arguments binds to the parameterless overload below, not to this one, because C#
    /// prefers the candidate that needs no default value.
    /// </summary>
    public async Task<IEnumerable<LossEventTypeDamageTypeModel>> GetAll(LossEventType? filterLossEventType = null)
    {
        IEnumerable<LossEventTypeDamageTypeModel> result = await _httpClient.GetFromJsonAsync<IEnumerable<LossEventTypeDamageTypeModel>>($"api/LossEventTypeDamageTypes?lossEventType={filterLossEventType}");
        return result ?? [];
    }

    public async Task<IEnumerable<LossEventTypeDamageTypeModel>> GetAll()
    {
        IEnumerable<LossEventTypeDamageTypeModel> result = await _httpClient.GetFromJsonAsync<IEnumerable<LossEventTypeDamageTypeModel>>($"api/LossEventTypeDamageTypes");
        return result ?? [];
    }

    /// <summary>
    /// PUT goes to the collection route with no id, so the mapping to update is carried only in the
    /// body.
    /// </summary>
    public async Task Modify(LossEventTypeDamageTypeModel model)
        => (await _httpClient.PutAsJsonAsync($"api/LossEventTypeDamageTypes", model))
        .SytenexEnsureSuccessStatusCode();
}
