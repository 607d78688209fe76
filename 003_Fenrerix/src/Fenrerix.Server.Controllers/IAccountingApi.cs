using Fenrerix.Models.Dtos;
using Fenrerix.Shared;

namespace Fenrerix.Server.Controllers;

/// <summary>
/// The accounting API. The client calls it through an HTTP implementation; the server's accounting controller implements it.
/// </summary>
public interface IAccountingApi
{
    /// <summary>The full accounting of a case file.</summary>
    Task<AccountingOverviewInfo> GetAccounting(Guid caseFileId);

    /// <summary>The accounting of a case file as the injured party sees it.</summary>
    Task<AccountingOverviewInfo> GetInjuredPartyAccounting(Guid caseFileId);

    Task<AccountingBatchesInfo> GetAccountingBatchesInfo();

    Task<IEnumerable<AccountingBatchInfo>> GetAccountingBatches(string accountingSystem, int year);

    /// <summary>Sends a batch to the accounting system again.</summary>
    Task ReassignAccountingBatch(Guid batchId);
}
