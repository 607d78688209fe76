/*
 * Fetches the grantable companies as CompanyInfo from a relative API path, resolved against the
 * injected HttpClient's base address.
 */
using Fenrerix.Shared;
using System.Net.Http.Json;


namespace Fenrerix.Client.Services
{
    public class CompanyService : ICompanyService
    {
        private readonly HttpClient _httpClient;

        public CompanyService(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public async Task<IEnumerable<CompanyInfo>> GetAllGrantableAsInfo()
        {
            return await _httpClient.GetFromJsonAsync<IEnumerable<CompanyInfo>>("api/Companies/GrantableInfos");
        }
    }
}
