/*
 * Gathers the unbatched accounting transactions of case files whose loss-event type the chosen
 * accounting system covers into one AccountingBatch, writes its XML payload and sends it to the
 * external accounting system. CreateAndTransferAsync seeds the default system when none exists. It
 * then moves the transactions and the matching fee approval cards into the batch, builds the
 * payload with PayloadAsync, saves, and calls TransferAsync. TransferAsync can also be called
 * again on a saved batch; it records the outcome and stores the payout letters only on the batch's
 * first successful transfer. Csv turns batch summaries into a spreadsheet export.
 */
using System.Globalization;
using System.Text;
using System.Xml.Linq;
using Fenrerix.Domain;
using Fenrerix.Domain.Accounting;
using Fenrerix.Domain.CaseCards;
using Fenrerix.Domain.Core;
using Fenrerix.Navision;
using Fenrerix.Server.CaseFiles;
using Fenrerix.Server.Data;
using Fenrerix.Server.Letters;
using Microsoft.EntityFrameworkCore;

namespace Fenrerix.Server.Accounting;

/// <summary>
/// Accounting batches: the unbatched transactions of the case files under an accounting system gathered into the
/// domain's AccountingBatch, its Payload the Navision Stat XML (records of table "Vendor" for new creditors and
/// "Gen. Journal Line" for each side of each entry), transferred to Navision Stat (a stand-in here).
/// </summary>
public class AccountingBatches(FenrerixDbContext db, ICaseFileRepository caseFiles, IServiceProvider services)
{
    /// <summary>The accounting system the client picks first.</summary>
    public const string DefaultAccountingSystem = "Selderix";

    /// <summary>
    /// Every element of the payload is in this XML namespace: the Batch root, each Record and each
    /// Field.
    /// </summary>
    private static readonly XNamespace Ns = "http://www.oes.dk/NavisionStat/NavisionStatIntegration/2009/05/01";

    /// <summary>Seeds the default accounting system for every loss-event type, with its accounts and activity codes.</summary>
    public async Task EnsureAccountingSystemAsync()
    {
        // Seeding happens only into an empty table: once any accounting system exists, nothing is
        // added or changed, even for enum values added since.
        if (await db.AccountingSystems.AnyAsync())
            return;
        var system = new AccountingSystem { AccountingSystemName = DefaultAccountingSystem, SenderSystemName = "Fenrerix", NextJournalTransactionNo = 1 };
        // One row per LossEventType value, all with the same account numbers; DelRegnskab is the
        // enum value plus one, so a type with value 0 gets DelRegnskab 1 and one with value 2 gets
        // 3.
        foreach (var type in Enum.GetValues<LossEventType>())
            system.AccountingSystemLossEventTypes.Add(new AccountingSystemLossEventType
            {
                AccountingSystemName = DefaultAccountingSystem, LossEventType = type,
                LossReimbursementProvisionDebitAccountNo = 22110, LossReimbursementProvisionCreditAccountNo = 91110,
                ReimbursementPaidOutDebitAccountNo = 91110, IntermediaryReimbursementAccountNo = 63110,
                ActivityPaidOutDebitAccountNo = 22410, DelRegnskab = (int)type + 1
            });
        // Activity codes are 100 plus the enum value, so value 3 gives code 103.
        foreach (var activity in Enum.GetValues<ActivityType>())
            system.AccountingActivities.Add(new AccountingActivity { AccountingSystemName = DefaultAccountingSystem, ActivityType = activity, ActivityCode = 100 + (int)activity });
        db.AccountingSystems.Add(system);
        // The system and all its child rows are saved in one call.
        await db.SaveChangesAsync();
    }

    /// <summary>Builds a batch of the system's unbatched transactions and transfers it; null when there is nothing to send.</summary>
    public async Task<AccountingBatch?> CreateAndTransferAsync(string accountingSystemName)
    {
        // Seeding first means the default system name always resolves; any other unknown name
        // returns null with nothing saved.
        await EnsureAccountingSystemAsync();
        var system = await db.AccountingSystems.Include(x => x.AccountingSystemLossEventTypes).Include(x => x.AccountingActivities)
            .SingleOrDefaultAsync(x => x.AccountingSystemName == accountingSystemName);
        if (system == null)
            return null;
        // Case file ids come from unbatched transactions in the database. The case files are then
        // loaded through the repository and filtered in memory to those whose loss-event type the
        // system has accounts for; transactions of other types stay unbatched.
        var caseFileIds = await db.AccountingTransactions.Where(x => x.BatchId == null).Select(x => x.CaseFileId).Distinct().ToListAsync();
        var files = (await caseFiles.GetCaseFiles().Where(x => caseFileIds.Contains(x.CaseFileId)).ToListAsync())
            .Where(x => system.AccountingSystemLossEventTypes.Any(t => t.LossEventType == x.LossEventType)).ToList();
        // Only the transactions on the loaded case files that still have no batch are taken; with
        // none, null is returned and nothing is created or saved.
        var transactions = files.SelectMany(x => x.AccountingTransactions.Where(t => t.BatchId == null)).ToList();
        if (transactions.Count == 0)
            return null;

        var batch = new AccountingBatch(Guid.NewGuid(), system, CaseFileService.EnvironmentIdentifier);
        // Called before the payload is built, since PayloadAsync reads the batch's Name,
        // BatchNumber and PostingDate.
        system.AssignNextBatch(batch);
        foreach (var transaction in transactions)
        {
            // Both the navigation and BatchId are set, and the transaction goes into
            // batch.Transactions, which PayloadAsync iterates.
            transaction.Batch = batch;
            transaction.BatchId = batch.BatchId;
            batch.Transactions.Add(transaction);
        }
        // Fee approval cards whose CaseCardId is referenced by an activity entry in this batch are
        // stamped with the batch id, so they are saved as sent together with the transactions.
        var feeIds = transactions.SelectMany(x => x.Entries).OfType<AbstractActivityAccountingTransactionEntry>().Select(x => x.CaseCardId).ToHashSet();
        foreach (var fee in files.SelectMany(x => x.CaseCards.OfType<FeeApprovalCaseCard>()).Where(x => feeIds.Contains(x.CaseCardId)))
            fee.BatchId = batch.BatchId;
        // The payload is built and stored before the first save, so the batch, its transactions,
        // the fee stamps and the XML are persisted together. If the transfer then fails, the saved
        // batch keeps its payload with status Failed, and TransferAsync can be called on it again.
        batch.Payload = (await PayloadAsync(batch, system, files)).ToString();
        db.AccountingBatches.Add(batch);
        await db.SaveChangesAsync();
        await TransferAsync(batch);
        return batch;
    }

    /// <summary>
    /// Sends the batch's XML to Navision Stat and records the answer. When it is first created there, the letter of each
    /// payout in it is stored, as the payout form says, from the caseworker who made the payout.
    /// </summary>
    public async Task TransferAsync(AccountingBatch batch)
    {
        // Captured before Status is overwritten: it tells whether an earlier transfer of this
        // batch already succeeded, so letters are stored on the first success only and not again
        // when a created batch is resent.
        var transferred = batch.Status == AccountingBatchStatus.CreatedInAccountingSystem;
        // A missing Name falls back to the batch id and a missing payload to an empty string.
        var result = new NavisionStat().Transfer(batch.Name ?? batch.BatchId.ToString(), batch.Payload ?? "");
        batch.Status = result.CreatedInAccountingSystem ? AccountingBatchStatus.CreatedInAccountingSystem : AccountingBatchStatus.Failed;
        batch.StatusMessage = result.Message;
        // Completed is taken from the result only on success and cleared otherwise.
        batch.Completed = result.CreatedInAccountingSystem ? result.Completed : null;
        if (!transferred && result.CreatedInAccountingSystem)
            await StorePayoutLettersAsync(batch);
        // The status is saved first; domain events are then dispatched, and the second save
        // persists whatever their handlers changed.
        await db.SaveChangesAsync();
        await services.GetRequiredService<IDomainEventService>().DispatchAllEvents();
        await db.SaveChangesAsync();
    }

    /// <summary>
    /// For each case file with a transaction in this batch, finds the payouts booked by the batch's
    /// payment entries and stores the letter of each. The letter is rendered for the caseworker
    /// role and signed with the user name of the payout's last change, or an empty name when there
    /// is none.
    /// </summary>
    private async Task StorePayoutLettersAsync(AccountingBatch batch)
    {
        var letters = ActivatorUtilities.GetServiceOrCreateInstance<LetterWriter>(services);
        foreach (var caseFile in await caseFiles.GetCaseFiles().Where(x => x.AccountingTransactions.Any(t => t.BatchId == batch.BatchId)).ToListAsync())
        {
            // Loaded before LastChangeTransaction?.User is read below.
            await caseFiles.LoadUserTransactionsAsync(caseFile);
            var paid = caseFile.AccountingTransactions.Where(x => x.BatchId == batch.BatchId).SelectMany(x => x.Entries)
                .OfType<PaymentAccountingTransactionEntry>().Select(x => x.ReimburseCaseCardId).ToHashSet();
            foreach (var payout in caseFile.ReimburseCaseCards.Where(x => paid.Contains(x.CaseCardId)))
                await letters.Store(caseFile, payout.ToModel(CaseFileRole.Caseworker), payout.LastChangeTransaction?.User?.GetUserName() ?? "");
        }
    }

    /// <summary>
    /// Builds the Batch document in the order of the transactions and their entries. Each entry
    /// produces two Gen. Journal Lines whose amounts cancel (one +Amount, one -Amount), and a
    /// Vendor record precedes the first line of each creditor number.
    /// </summary>
    private async Task<XDocument> PayloadAsync(AccountingBatch batch, AccountingSystem system, List<CaseFile> files)
    {
        // All creditor handles are loaded once per batch and matched in memory for each payment.
        var handles = await db.CreditorHandles.ToListAsync();
        var records = new List<XElement>();
        // The line counter runs across the whole batch, not per transaction, so Line No. values
        // never repeat within a batch.
        var line = 0;
        // Creditor numbers that already have a Vendor record in this batch; a second payment to
        // the same creditor adds journal lines only.
        var creditors = new HashSet<int>();
        foreach (var transaction in batch.Transactions)
        {
            // Single holds because every transaction in the batch came from one of these files.
            var caseFile = files.Single(x => x.CaseFileId == transaction.CaseFileId);
            var accounts = system.AccountingSystemLossEventTypes.Single(x => x.LossEventType == caseFile.LossEventType);
            // Entries marked DisableTransfer or with a zero amount produce no lines.
            foreach (var entry in transaction.Entries.Where(x => !x.DisableTransfer && x.Amount != 0))
            {
                var text = $"{caseFile.CaseFileNumber} {Describe(entry)}";
                switch (entry)
                {
                    case AssessmentAccountingTransactionEntry:
                        // With the seeded accounts, an assessment entry of 5000 becomes account
                        // 22110 at 5000.00 and account 91110 at -5000.00; a negative
                        // (neutralising) amount flips both signs.
                        records.Add(Line(++line, transaction, AccountingAccountType.Finans, accounts.LossReimbursementProvisionDebitAccountNo, entry.Amount, text, accounts));
                        records.Add(Line(++line, transaction, AccountingAccountType.Finans, accounts.LossReimbursementProvisionCreditAccountNo, -entry.Amount, text, accounts));
                        break;
                    case PaymentAccountingTransactionEntry payment:
                        // CPR is tried first, and only when the creditor has a non-empty CPR, then
                        // CVR; with no matching handle the creditor number is 0.
                        var creditor = caseFile.ReimburseCaseCards.Single(x => x.CaseCardId == payment.ReimburseCaseCardId).GetCreditor();
                        var handle = handles.OfType<CprCreditorHandle>().FirstOrDefault(x => creditor.Cpr is { Length: > 0 } && x.Cpr == creditor.Cpr)
                                     ?? (CreditorHandle?)handles.OfType<CvrCreditorHandle>().FirstOrDefault(x => x.Cvr == creditor.Cvr);
                        var creditorNo = handle?.CreditorNumber ?? 0;
                        if (creditors.Add(creditorNo))
                            records.Add(Record("Vendor", ("No.", creditorNo), ("Name", creditor.Name), ("CPR", creditor.Cpr), ("CVR", creditor.Cvr)));
                        // The paid-out account is debited and the creditor is credited, as account
                        // type Kreditor with the creditor number as account number.
                        records.Add(Line(++line, transaction, AccountingAccountType.Finans, accounts.ReimbursementPaidOutDebitAccountNo, entry.Amount, text, accounts));
                        records.Add(Line(++line, transaction, AccountingAccountType.Kreditor, creditorNo, -entry.Amount, text, accounts));
                        break;
                    case AbstractActivityAccountingTransactionEntry activity:
                        // Without an activity row for the entry's type the code is null, and the
                        // Aktivitet field is left out of both lines.
                        var code = system.AccountingActivities.FirstOrDefault(x => x.ActivityType == activity.ActivityType)?.ActivityCode;
                        records.Add(Line(++line, transaction, AccountingAccountType.Finans, accounts.ActivityPaidOutDebitAccountNo, entry.Amount, text, accounts, code));
                        records.Add(Line(++line, transaction, AccountingAccountType.Finans, accounts.IntermediaryReimbursementAccountNo, -entry.Amount, text, accounts, code));
                        break;
                }
            }
        }
        // PostingDate is written as yyyy-MM-dd; a missing name, batch number or sender becomes an
        // empty string or 0 in its attribute.
        return new XDocument(new XElement(Ns + "Batch",
            new XAttribute("Name", batch.Name ?? ""), new XAttribute("BatchNumber", batch.BatchNumber ?? 0),
            new XAttribute("Sender", system.SenderSystemName ?? ""), new XAttribute("PostingDate", batch.PostingDate.ToString("yyyy-MM-dd")),
            records));

        // Line No. is the counter times 10000, so the lines run 10000, 20000, 30000. Amount is
        // formatted with two decimals and a dot, so -1234.5 becomes -1234.50, and Description is
        // cut to its first 50 characters.
        XElement Line(int no, AccountingTransaction transaction, AccountingAccountType type, int account, decimal amount, string text,
            AccountingSystemLossEventType accounts, int? activityCode = null)
            => Record("Gen. Journal Line", ("Journal Batch Name", batch.Name), ("Line No.", no * 10000),
                ("Posting Date", batch.PostingDate.ToString("yyyy-MM-dd")), ("Document No.", transaction.AccountingTransactionNumber),
                ("Account Type", type.ToString()), ("Account No.", account), ("Amount", amount.ToString("0.00", CultureInfo.InvariantCulture)),
                ("Description", text.Length > 50 ? text[..50] : text), ("Delregnskab", accounts.DelRegnskab), ("Aktivitet", activityCode));
    }

    /// <summary>
    /// Fields whose value is null are omitted, so a batch without a name has no Journal Batch Name
    /// field and a creditor without a CVR has no CVR field.
    /// </summary>
    private static XElement Record(string table, params (string Name, object? Value)[] fields)
        => new(Ns + "Record", new XAttribute("Table", table),
            fields.Where(x => x.Value != null).Select(x => new XElement(Ns + "Field", new XAttribute("Name", x.Name), x.Value!.ToString())));

    /// <summary>
    /// The Danish line text for each kind of entry. An assessment flagged as neutralising reads as
    /// a payout that lifts the provision, and an activity without a description falls back to a
    /// default text.
    /// </summary>
    private static string Describe(AccountingTransactionEntry entry) => entry switch
    {
        AssessmentAccountingTransactionEntry { IsNeutralizingTransaction: true } => "Udbetaling, hensættelse ophævet",
        AssessmentAccountingTransactionEntry => "Hensættelse",
        PaymentAccountingTransactionEntry => "Udbetaling",
        AbstractActivityAccountingTransactionEntry a => a.Description ?? "Godtgørelse",
        _ => ""
    };

    /// <summary>The list of batches as CSV (semicolon-separated, as Danish spreadsheets read it).</summary>
    public static string Csv(IEnumerable<Models.Dtos.AccountingBatchInfo> batches)
    {
        // The header names the nine columns in Danish, in the order the values are written below.
        var csv = new StringBuilder("Regnskabssystem;Nummer;Navn;Oprettet;Afsluttet;Status;Besked;Transaktioner;Posteringslinjer\r\n");
        // Each value has its semicolons replaced by commas so it cannot split a column, null
        // becomes empty, and every row ends in CRLF; a status message "a;b" is written as "a,b".
        foreach (var b in batches)
            csv.Append(string.Join(";", new[]
            {
                b.AccountingSystemName, b.BatchNumber?.ToString(), b.Name, b.Created.ToString("yyyy-MM-dd HH:mm"), b.Completed?.ToString("yyyy-MM-dd HH:mm"),
                b.Status.GetDisplayName(), b.StatusMessage, b.TransactionCount.ToString(), b.TransactionLineCount.ToString()
            }.Select(x => (x ?? "").Replace(";", ",")))).Append("\r\n");
        return csv.ToString();
    }
}
