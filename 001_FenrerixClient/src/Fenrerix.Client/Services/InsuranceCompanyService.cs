/*
 * Client-side wrapper over the insurance-company HTTP API. Each method sends one request through
 * the injected HttpClient: reads return JSON lists or single info objects, and writes send a model
 * with PUT or POST. Writes pass their response to SytenexEnsureSuccessStatusCode, while reads rely
 * on GetFromJsonAsync, which throws HttpRequestException on a non-success status. The client is
 * the only state, so calls can come in any order. IsCvrUnique is the one method that decides
 * something from the returned data.
 */
using Microsoft.IdentityModel.Tokens;
using Fenrerix.Models;
using Fenrerix.Shared;
using System.Net.Http.Json;

namespace Fenrerix.Client.Services;

public class InsuranceCompanyService(HttpClient httpClient) : IInsuranceCompanyService
{
    private readonly HttpClient _httpClient = httpClient;

    /// <summary>
    /// The caller builds the full request URI, including any paging or filter query, and the paged
    /// envelope is split into its item list and pagination data. A JSON null body leaves response
    /// null, and the member access then throws NullReferenceException.
    /// </summary>
    public async Task<(IList<InsuranceCompanyModel> Entities, PaginationModel Pagination)> GetInsuranceCompaniesAsync(string requestUri)
    {
        PagingResponse<InsuranceCompanyModel> response = await _httpClient.GetFromJsonAsync<PagingResponse<InsuranceCompanyModel>>(requestUri);
        return (response.Items, response.Pagination);
    }

    /// <summary>
    /// The route uses the model's own InsuranceCompanyId, so that id must be set before calling.
    /// </summary>
    public async Task Modify(InsuranceCompanyModel company)
        => (await _httpClient.PutAsJsonAsync($"api/InsuranceCompanies/{company.InsuranceCompanyId}", company))
        .SytenexEnsureSuccessStatusCode();

    public async Task Add(InsuranceCompanyModel company)
        => (await _httpClient.PostAsJsonAsync("api/InsuranceCompanies/", company))
        .SytenexEnsureSuccessStatusCode();

    /// <summary>
    /// A CVR counts as unique when no company has it, or when the single company that has it is
    /// this company, which lets an edit keep its own CVR. Because &amp;&amp; binds tighter than ||,
    /// the condition reads as empty OR (exactly one AND same id). Example: one match with the same
    /// id gives true, while one match with another id, or two matches, gives false.
    /// </summary>
    public async Task<bool> IsCvrUnique(InsuranceCompanyModel company)
    {
        IEnumerable<InsuranceCompanyInfo> result = await _httpClient.GetFromJsonAsync<IEnumerable<InsuranceCompanyInfo>>("api/InsuranceCompanies/InfosByCvr/" + company.CvrNumber);
        if (result.IsNullOrEmpty() || result.Count() == 1 && result.FirstOrDefault().InsuranceCompanyId == company.InsuranceCompanyId)
        {
            return true;
        }
        return false;
    }

    public async Task<IList<InsuranceCompanyInfo>> GetAllIncludingInactiveAsInfo()
        => await _httpClient.GetFromJsonAsync<List<InsuranceCompanyInfo>>("api/InsuranceCompanies/Infos");

    public async Task<IList<InsuranceCompanyInfo>> GetActiveAsInfo()
        => await _httpClient.GetFromJsonAsync<List<InsuranceCompanyInfo>>("api/InsuranceCompanies/Infos/Active");

    public async Task<IList<InsuranceCompanyInfo>> GetCompaniesUserHasRolesInAsInfo()
        => await _httpClient.GetFromJsonAsync<List<InsuranceCompanyInfo>>("api/InsuranceCompanies/UserHasRolesInAsInfos");

    public async Task<IList<InsuranceCompanyInfo>> CaseWorkerCanFileClaimForCompanies()
        => await _httpClient.GetFromJsonAsync<List<InsuranceCompanyInfo>>("api/InsuranceCompanies/Infos/caseworker");

    public async Task<IEnumerable<InsuranceCompanyInfo>> GetAllGrantableAsInfo()
        => await _httpClient.GetFromJsonAsync<IEnumerable<InsuranceCompanyInfo>>("api/InsuranceCompanies/GrantableInfos");

    public async Task<InsuranceCompanyInfo> GetInsuranceCompanyInfo(Guid insuranceCompanyId)
        => await _httpClient.GetFromJsonAsync<InsuranceCompanyInfo>($"api/InsuranceCompanies/Infos/{insuranceCompanyId}");

    public async Task<InsuranceCompanyInfo> GetInsuranceCompanyInfoByCvr(string cvr)
        => await _httpClient.GetFromJsonAsync<InsuranceCompanyInfo>("api/InsuranceCompanies/InfoByCvr/" + cvr);

    /// <summary>
    /// The enum goes into the path in its ToString form, which is the member name for a defined
    /// value.
    /// </summary>
    public async Task<IList<UserInfo>> GetLocalAssessorsByLossEventType(Guid insuranceCompanyId, Domain.Core.LossEventType lossEventType)
        => await _httpClient.GetFromJsonAsync<IList<UserInfo>>($"api/InsuranceCompanies/{insuranceCompanyId}/{lossEventType}/localassessors");

    public async Task<IList<UserInfo>> GetCaseWorkersByLossEventType(Guid insuranceCompanyId, Domain.Core.LossEventType lossEventType)
        => await _httpClient.GetFromJsonAsync<IList<UserInfo>>($"api/InsuranceCompanies/{insuranceCompanyId}/{lossEventType}/caseworkers");
}
