/*
 * Serves a case file's accounting overview to users who hold a role on the case, and lets system
 * administrators list, download, create and resend accounting batches. Overview loads the user and
 * the case file, works out the role and maps the case with or without the injured-party view; an
 * injured party may ask only for that view. The batch actions use AccountingBatches, obtained from
 * the request's services, and query batches and accounting systems on the database context. The
 * explicit IAccountingApi members call the same actions and unwrap their values.
 */
using System.Text;
using Fenrerix.Domain;
using Fenrerix.Domain.Core;
using Fenrerix.Models.Dtos;
using Fenrerix.Server.Accounting;
using Fenrerix.Server.Authentication;
using Fenrerix.Server.CaseFiles;
using Fenrerix.Server.Data;
using Fenrerix.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace Fenrerix.Server.Controllers;

/// <summary>
/// A case file's accounting (the domain's accounting overview) for its participants, the injured party reading its own
/// view; and the accounting batches sent to Navision Stat, for system administrators.
/// </summary>
[ApiController]
[Authorize]
[Route("api/accounting")]
public class AccountingController(ICaseFileService caseFileService, CurrentUser currentUser, FenrerixDbContext db)
    : ControllerBase, IAccountingApi
{
    /// <summary>
    /// Resolved from the request's services, or built with injected dependencies if the type is not
    /// registered. This happens again on each access of the property.
    /// </summary>
    private AccountingBatches Batches => ActivatorUtilities.GetServiceOrCreateInstance<AccountingBatches>(HttpContext.RequestServices);

    [HttpGet("{caseFileId:guid}")]
    public async Task<ActionResult<AccountingOverviewInfo>> Get(Guid caseFileId) => await Overview(caseFileId, injuredPartyView: false);

    [HttpGet("{caseFileId:guid}/injuredparty")]
    public async Task<ActionResult<AccountingOverviewInfo>> GetInjuredParty(Guid caseFileId) => await Overview(caseFileId, injuredPartyView: true);

    private async Task<ActionResult<AccountingOverviewInfo>> Overview(Guid caseFileId, bool injuredPartyView)
    {
        var user = await currentUser.GetUserAsync();
        if (user == null)
            return StatusCode(StatusCodes.Status401Unauthorized, "Du skal være logget ind.");
        var caseFile = await caseFileService.GetCaseFileByIdAsync(caseFileId);
        if (caseFile == null)
            return NotFound("Sagen findes ikke.");
        // Any role other than None may read the overview; an injured party is further limited to
        // the injured-party view.
        var role = CaseFileService.DetermineUserRole(caseFile, user);
        if (role == CaseFileRole.None)
            return StatusCode(StatusCodes.Status403Forbidden, "Du har ikke adgang til sagen.");
        if (role == CaseFileRole.InjuredParty && !injuredPartyView)
            return StatusCode(StatusCodes.Status403Forbidden, "Som skadelidt kan du kun se skadelidtes overblik.");
        // The info converts implicitly to the ActionResult.
        return AccountingOverviewMapping.ToInfo(caseFile, injuredPartyView);
    }

    [HttpGet("Batches")]
    [Authorize(Roles = nameof(BaseRole.SystemAdministrator))]
    public async Task<ActionResult<AccountingBatchesInfo>> BatchesInfo()
    {
        // Called before the accounting system names are read below.
        await Batches.EnsureAccountingSystemAsync();
        // Only the Created column is fetched, and the year is taken in memory. With no batches
        // both ends are the current year. Batches created only in an earlier year give that year
        // as MinYear and the current year as MaxYear.
        var created = (await db.AccountingBatches.Select(x => x.Created).ToListAsync()).Select(x => x.Year).ToList();
        return new AccountingBatchesInfo
        {
            AccountingSystemNames = await db.AccountingSystems.Select(x => x.AccountingSystemName).OrderBy(x => x).ToListAsync(),
            MinYear = created.Count > 0 ? created.Min() : DateTime.Today.Year,
            MaxYear = Math.Max(DateTime.Today.Year, created.Count > 0 ? created.Max() : 0)
        };
    }

    [HttpGet("Batches/{accountingSystem}/{year:int}")]
    [Authorize(Roles = nameof(BaseRole.SystemAdministrator))]
    public async Task<ActionResult<IEnumerable<AccountingBatchInfo>>> List(string accountingSystem, int year)
    {
        // An unknown system name is answered 404 rather than with an empty list.
        if (!await db.AccountingSystems.AnyAsync(x => x.AccountingSystemName == accountingSystem))
            return NotFound("Regnskabssystemet findes ikke.");
        return (await BatchInfos(accountingSystem, year)).ToList();
    }

    [HttpGet("Batches/{accountingSystem}/{year:int}/download")]
    [Authorize(Roles = nameof(BaseRole.SystemAdministrator))]
    public async Task<IActionResult> DownloadList(string accountingSystem, int year)
    {
        if (!await db.AccountingSystems.AnyAsync(x => x.AccountingSystemName == accountingSystem))
            return NotFound("Regnskabssystemet findes ikke.");
        var csv = AccountingBatches.Csv(await BatchInfos(accountingSystem, year));
        // The UTF-8 byte-order mark is prepended so that spreadsheet programs detect the encoding
        // of the Danish text.
        return File(Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes(csv)).ToArray(), "text/csv", $"overfoersler-{accountingSystem}-{year}.csv");
    }

    [HttpGet("Batches/{batchId:guid}/download")]
    [Authorize(Roles = nameof(BaseRole.SystemAdministrator))]
    public async Task<IActionResult> DownloadBatch(Guid batchId)
    {
        var batch = await db.AccountingBatches.SingleOrDefaultAsync(x => x.BatchId == batchId);
        if (batch == null)
            return NotFound("Overførslen findes ikke.");
        // A batch without a stored payload has nothing to download and is also answered 404.
        if (batch.Payload == null)
            return NotFound("Overførslen har intet indhold.");
        // The file name falls back to the batch id when the batch has no name.
        return File(Encoding.UTF8.GetBytes(batch.Payload), "application/xml", $"{batch.Name ?? batch.BatchId.ToString()}.xml");
    }

    /// <summary>Sends a batch to Navision Stat again ("Genkør": one that failed, or one already created there).</summary>
    [HttpPost("Batches/{batchId:guid}/reassign")]
    [Authorize(Roles = nameof(BaseRole.SystemAdministrator))]
    public async Task<IActionResult> Reassign(Guid batchId)
    {
        var batch = await db.AccountingBatches.SingleOrDefaultAsync(x => x.BatchId == batchId);
        if (batch == null)
            return NotFound("Overførslen findes ikke.");
        // Any existing batch is sent again; no status is checked here.
        await Batches.TransferAsync(batch);
        return NoContent();
    }

    /// <summary>Gathers the system's transactions not yet sent into a new batch and sends it to Navision Stat.</summary>
    [HttpPost("Batches/{accountingSystem}")]
    [Authorize(Roles = nameof(BaseRole.SystemAdministrator))]
    public async Task<ActionResult<AccountingBatchInfo>> CreateBatch(string accountingSystem)
    {
        await Batches.EnsureAccountingSystemAsync();
        if (!await db.AccountingSystems.AnyAsync(x => x.AccountingSystemName == accountingSystem))
            return NotFound("Regnskabssystemet findes ikke.");
        // A null batch is answered 204 No Content instead of batch info.
        var batch = await Batches.CreateAndTransferAsync(accountingSystem);
        if (batch == null)
            return NoContent();
        return ToInfo(batch);
    }

    /// <summary>
    /// Filters by system in the database but by year in memory, after loading all of the system's
    /// batches with their transactions and entries.
    /// </summary>
    private async Task<IEnumerable<AccountingBatchInfo>> BatchInfos(string accountingSystem, int year)
        => (await db.AccountingBatches.Include(x => x.Transactions).ThenInclude(x => x.Entries)
                .Where(x => x.AccountingSystemName == accountingSystem).ToListAsync())
            .Where(x => x.Created.Year == year)
            .OrderByDescending(x => x.Created)
            .Select(ToInfo);

    /// <summary>
    /// A missing transaction list or line count shows as zero.
    /// </summary>
    private static AccountingBatchInfo ToInfo(AccountingBatch batch) => new()
    {
        BatchId = batch.BatchId, AccountingSystemName = batch.AccountingSystemName, BatchNumber = batch.BatchNumber, Name = batch.Name,
        Created = batch.Created, Completed = batch.Completed, Status = batch.Status, StatusMessage = batch.StatusMessage,
        TransactionCount = batch.Transactions?.Count ?? 0, TransactionLineCount = batch.GenJournalLineCount ?? 0
    };

    /// <summary>
    /// Value is set only when the action returned the object itself. On a 401, 403 or 404 result it
    /// is null, and these members return that null.
    /// </summary>
    async Task<AccountingOverviewInfo> IAccountingApi.GetAccounting(Guid caseFileId) => (await Get(caseFileId)).Value!;

    async Task<AccountingOverviewInfo> IAccountingApi.GetInjuredPartyAccounting(Guid caseFileId) => (await GetInjuredParty(caseFileId)).Value!;

    async Task<AccountingBatchesInfo> IAccountingApi.GetAccountingBatchesInfo() => (await BatchesInfo()).Value!;

    async Task<IEnumerable<AccountingBatchInfo>> IAccountingApi.GetAccountingBatches(string accountingSystem, int year)
        => (await List(accountingSystem, year)).Value!;

    /// <summary>
    /// Reassign's NoContent or NotFound result is discarded; the task completes either way.
    /// </summary>
    Task IAccountingApi.ReassignAccountingBatch(Guid batchId) => Reassign(batchId);
}
