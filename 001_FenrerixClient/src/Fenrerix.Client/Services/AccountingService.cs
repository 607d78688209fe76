/*
 * Client for the accounting API over the injected HttpClient. GET calls deserialize JSON replies
 * into info types, and the reassign call POSTs without a body.
 */
using System.Net.Http.Json;
using Fenrerix.Models.Dtos;
using Fenrerix.Server.Controllers;
using Fenrerix.Shared;

namespace Fenrerix.Client.Services;

public class AccountingService(HttpClient httpClient) : IAccountingApi
{
    /// <summary>
    /// ":D" writes the id as 32 hex digits with hyphens. GetFromJsonAsync throws on a non-success
    /// status.
    /// </summary>
    public async Task<AccountingOverviewInfo> GetAccounting(Guid caseFileId)
        => await httpClient.GetFromJsonAsync<AccountingOverviewInfo>($"api/accounting/{caseFileId:D}");

    public async Task<AccountingOverviewInfo> GetInjuredPartyAccounting(Guid caseFileId)
        => await httpClient.GetFromJsonAsync<AccountingOverviewInfo>($"api/accounting/{caseFileId:D}/injuredparty");

    public async Task<AccountingBatchesInfo> GetAccountingBatchesInfo()
        => await httpClient.GetFromJsonAsync<AccountingBatchesInfo>("api/Accounting/Batches");

    /// <summary>
    /// The system name is escaped so that spaces or slashes in it stay inside one path segment.
    /// </summary>
    public async Task<IEnumerable<AccountingBatchInfo>> GetAccountingBatches(string accountingSystemName, int year)
        => await httpClient.GetFromJsonAsync<IEnumerable<AccountingBatchInfo>>(
            $"api/Accounting/Batches/{Uri.EscapeDataString(accountingSystemName)}/{year}");

    /// <summary>
    /// SytenexEnsureSuccessStatusCode checks the response status; nothing is read from the body.
    /// </summary>
    public async Task ReassignAccountingBatch(Guid batchId)
        => (await httpClient.PostAsync($"api/Accounting/Batches/{batchId:D}/reassign", null)).SytenexEnsureSuccessStatusCode();
}
