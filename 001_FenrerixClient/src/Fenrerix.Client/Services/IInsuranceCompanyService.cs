/*
 * Declares the client's insurance-company operations. These cover a paged listing from a
 * caller-built request URI, add and modify, and a CVR-uniqueness check. There are also several
 * filtered lists of InsuranceCompanyInfo, single lookups by id or CVR, and caseworker or
 * local-assessor lists for a company and loss-event type.
 */
using Microsoft.IdentityModel.Tokens;
using Fenrerix.Models;
using Fenrerix.Shared;
using System.Net.Http.Json;

namespace Fenrerix.Client.Services;

public interface IInsuranceCompanyService
{
    /// <summary>
    /// The tuple returns a page of companies together with its PaginationModel.
    /// </summary>
    Task<(IList<InsuranceCompanyModel> Entities, PaginationModel Pagination)> GetInsuranceCompaniesAsync(string requestUri);
    Task Modify(InsuranceCompanyModel company);
    Task Add(InsuranceCompanyModel company);
    Task<bool> IsCvrUnique(InsuranceCompanyModel company);
    Task<IList<InsuranceCompanyInfo>> GetAllIncludingInactiveAsInfo();
    Task<IList<InsuranceCompanyInfo>> GetActiveAsInfo();
    Task<IList<InsuranceCompanyInfo>> GetCompaniesUserHasRolesInAsInfo();
    Task<IList<InsuranceCompanyInfo>> CaseWorkerCanFileClaimForCompanies();
    Task<IEnumerable<InsuranceCompanyInfo>> GetAllGrantableAsInfo();
    Task<InsuranceCompanyInfo> GetInsuranceCompanyInfo(Guid insuranceCompanyId);
    Task<InsuranceCompanyInfo> GetInsuranceCompanyInfoByCvr(string cvr);
    Task<IList<UserInfo>> GetLocalAssessorsByLossEventType(Guid insuranceCompanyId, Domain.Core.LossEventType lossEventType);
    Task<IList<UserInfo>> GetCaseWorkersByLossEventType(Guid insuranceCompanyId, Domain.Core.LossEventType lossEventType);
}
