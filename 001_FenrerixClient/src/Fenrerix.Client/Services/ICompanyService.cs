/*
 * Contract with one method that returns all grantable companies as CompanyInfo records.
 */
using Fenrerix.Shared;
using System.Net.Http.Json;

namespace Fenrerix.Client.Services;

public interface ICompanyService
{
    Task<IEnumerable<CompanyInfo>> GetAllGrantableAsInfo();
}
