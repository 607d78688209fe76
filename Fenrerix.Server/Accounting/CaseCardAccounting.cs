/*
 * Brings a case file's accounting transactions in line with its approved assessments, payouts and
 * approved fees, adding new transactions rather than editing sent ones. SyncAsync first drops
 * unsent tracked transactions the case no longer holds, then runs the assessment, payout and fee
 * steps in that order. Each new transaction comes from NewTransactionAsync, which numbers it per
 * case and attaches the current user transaction. No method here calls SaveChangesAsync: additions
 * and removals stay in the DbContext for the caller to save.
 */
using Fenrerix.Domain;
using Fenrerix.Domain.Accounting;
using Fenrerix.Domain.CaseCards;
using Fenrerix.Domain.Core;
using Fenrerix.Server.CaseFiles;
using Fenrerix.Server.Data;
using Microsoft.EntityFrameworkCore;

namespace Fenrerix.Server.Accounting;

/// <summary>
/// Keeps a case file's accounting transactions in step with its cards, where the domain defines entries for them:
/// the approved assessments' awarded loss and reimbursement per damage type (AssessmentAccountingTransactionEntry),
/// a payout (ReimburseCaseCard: the provision neutralised and a PaymentAccountingTransactionEntry, the creditor given a
/// CreditorHandle number) and an approved fee (the fee approval cards' activity entries). Transactions already in a batch
/// are never changed; an assessment change after that is booked as a difference.
/// </summary>
public class CaseCardAccounting(FenrerixDbContext db, ICurrentUserTransaction currentUserTransaction)
{
    /// <summary>The hook of the card endpoints: after a card of one of these types is added, changed or deleted.</summary>
    public static async Task CardChangedAsync(IServiceProvider services, CaseFile caseFile, CaseCard card)
    {
        // Only these four card types trigger a sync; changes to any other card leave the
        // accounting untouched.
        if (card is ReimburseCaseCard or FeeApprovalCaseCard or CaseWorkerAssessmentApprovalCaseCard or DamageAssessmentCaseCard)
            await ActivatorUtilities.GetServiceOrCreateInstance<CaseCardAccounting>(services).SyncAsync(caseFile);
    }

    public async Task SyncAsync(CaseFile caseFile)
    {
        // Transactions the domain took off the case (a cancelled payout) and not yet sent.
        foreach (var gone in db.ChangeTracker.Entries<AccountingTransaction>().Select(x => x.Entity)
                     .Where(x => x.CaseFileId == caseFile.CaseFileId && x.BatchId == null && !caseFile.AccountingTransactions.Contains(x)).ToList())
            db.Remove(gone);

        await SyncAssessmentsAsync(caseFile);
        await SyncPayoutsAsync(caseFile);
        await SyncFeesAsync(caseFile);
    }

    private async Task SyncAssessmentsAsync(CaseFile caseFile)
    {
        var lossEventType = caseFile.LossEventType;
        var settings = await db.LossEventTypeDamageTypes.Where(x => x.LossEventType == lossEventType).ToListAsync();
        // Approved assessments are grouped by damage type. Reimbursement is the summed loss minus
        // the deductible from the type's rule for this loss-event type, or from a new default
        // setting when none is stored; a loss of 10000 with a deductible of 2000 gives (10000,
        // 8000).
        var awarded = caseFile.DamageAssessmentCaseCards.Where(IsApproved)
            .GroupBy(x => x.DamageType)
            .ToDictionary(x => x.Key, x =>
            {
                var loss = x.Sum(a => a.TotalLossAmount);
                var setting = settings.SingleOrDefault(s => s.DamageType == x.Key)
                              ?? new LossEventTypeDamageType { LossEventType = lossEventType, DamageType = x.Key };
                return (Loss: loss, Reimbursement: loss - setting.DeductibleRule.CalculateDeductible(loss, new LossReimbursement(0, 0), true));
            });
        // What is already booked per damage type, across sent and unsent transactions alike.
        // Neutralising entries from payouts are left out, so a payout does not look like a change
        // in the assessment.
        var booked = caseFile.AccountingTransactions.SelectMany(x => x.Entries).OfType<AssessmentAccountingTransactionEntry>()
            .Where(x => !x.IsNeutralizingTransaction && x.DamageType != null)
            .GroupBy(x => x.DamageType!.Value)
            .ToDictionary(x => x.Key, x => (Loss: x.Sum(e => e.LossAmount), Reimbursement: x.Sum(e => e.Amount)));

        // All differences found in one sync share one transaction, created only at the first
        // difference; when nothing differs, no transaction is made.
        AccountingTransaction? transaction = null;
        foreach (var type in awarded.Keys.Union(booked.Keys).OrderBy(x => x))
        {
            // A type missing on one side counts as (0, 0). Booked (10000, 8000) against awarded
            // (11000, 9000) adds an entry of reimbursement 1000 and loss 1000; a type no longer
            // awarded gets an entry reversing all it had booked, such as -8000 and -10000.
            var (loss, reimbursement) = awarded.GetValueOrDefault(type);
            var (bookedLoss, bookedReimbursement) = booked.GetValueOrDefault(type);
            if (loss == bookedLoss && reimbursement == bookedReimbursement)
                continue;
            transaction ??= await NewTransactionAsync(caseFile);
            transaction.AddEntry(new AssessmentAccountingTransactionEntry(type, reimbursement - bookedReimbursement, loss - bookedLoss));
        }
    }

    private async Task SyncPayoutsAsync(CaseFile caseFile)
    {
        // A payout counts as booked once any transaction, sent or not, has a payment entry for its
        // card; each other payout gets a transaction of its own.
        var paid = caseFile.AccountingTransactions.SelectMany(x => x.Entries).OfType<PaymentAccountingTransactionEntry>()
            .Select(x => x.ReimburseCaseCardId).ToHashSet();
        foreach (var payout in caseFile.ReimburseCaseCards.Where(x => !paid.Contains(x.CaseCardId)))
        {
            // With ReimburseAmount 3000 and LossAmount 3500, the transaction holds a neutralising
            // assessment entry of -3000 and -3500 followed by a payment entry for the card.
            var transaction = await NewTransactionAsync(caseFile);
            // The provision for the paid part is neutralised and the payment booked.
            transaction.AddEntry(new AssessmentAccountingTransactionEntry(payout.DamageType, -payout.ReimburseAmount, -payout.LossAmount, true));
            transaction.AddEntry(new PaymentAccountingTransactionEntry(payout));
            // The creditor's handle is found or created here so that the batch payload can find a
            // creditor number for it; its last transaction date is stamped with the current time.
            var handle = await CreditorHandleAsync(payout.GetCreditor());
            handle.LastTransactionDate = DateTimeOffset.Now;
        }
    }

    private async Task SyncFeesAsync(CaseFile caseFile)
    {
        // Only approved fee cards with a non-zero amount count, with the local assessor card's
        // amount read through its own type; they are keyed by card id.
        var fees = caseFile.CaseCards.OfType<FeeApprovalCaseCard>()
            .Where(x => x.IsApproved && (x is FeeLocalAssessorApprovalCaseCard l ? l.Amount : x.Amount) != 0).ToDictionary(x => x.CaseCardId);
        var booked = caseFile.AccountingTransactions
            .SelectMany(x => x.Entries.OfType<AbstractActivityAccountingTransactionEntry>().Select(e => (Transaction: x, Entry: e))).ToList();
        // An unsent transaction holding an entry for a fee that no longer qualifies is removed
        // whole, from the case and from the context; sent ones stay.
        foreach (var (transaction, entry) in booked.Where(x => x.Transaction.BatchId == null && !fees.ContainsKey(x.Entry.CaseCardId)))
        {
            caseFile.AccountingTransactions.Remove(transaction);
            db.Remove(transaction);
        }
        // Fees with no activity entry anywhere on the case get one new transaction each; a fee
        // card type not listed below yields null and is skipped.
        foreach (var fee in fees.Values.Where(x => booked.All(b => b.Entry.CaseCardId != x.CaseCardId)))
        {
            AccountingTransactionEntry entry = fee switch
            {
                FeeCaseFileApprovalCaseCard x => new FeeCaseFileApprovalAccountingTransactionEntry(x, Describe(x)),
                FeeLocalAssessorApprovalCaseCard x => new FeeLocalAssessorApprovalAccountingTransactionEntry(x, Describe(x)),
                FeeReviewApprovalCaseCard x => new FeeReviewApprovalAccountingTransactionEntry(x, Describe(x)),
                FeeSiteSurveyApprovalCaseCard x => new FeeSiteSurveyApprovalAccountingTransactionEntry(x, Describe(x)),
                _ => null!
            };
            if (entry != null)
                (await NewTransactionAsync(caseFile)).AddEntry(entry);
        }
    }

    /// <summary>The creditor's handle in the accounting system, numbered on first use.</summary>
    private async Task<CreditorHandle> CreditorHandleAsync(Creditor creditor)
    {
        // Stored handles and those added in this context are searched together, so two payouts to
        // one creditor in the same sync share one handle and number.
        var repository = new CreditorHandleRepository(db);
        var handles = repository.CreditorHandles.AsEnumerable().Concat(repository.AddedCreditorHandles).ToList();
        // A non-empty CPR decides a lookup by CPR; otherwise the CVR is matched, the same order
        // the batch payload uses.
        var existing = creditor.Cpr is { Length: > 0 } cpr
            ? handles.OfType<CprCreditorHandle>().FirstOrDefault(x => x.Cpr == cpr)
            : (CreditorHandle?)handles.OfType<CvrCreditorHandle>().FirstOrDefault(x => x.Cvr == creditor.Cvr);
        if (existing != null)
            return existing;
        // A new handle takes the repository's next creditor number; a null CVR is stored as an
        // empty string.
        var number = await repository.GetNextCreditorNumber();
        return creditor.Cpr is { Length: > 0 }
            ? repository.AddCprCreditorHandle(number, creditor.Cpr)
            : repository.AddCvrCreditorHandle(number, creditor.Cvr ?? "");
    }

    /// <summary>
    /// The number is computed before the transaction joins the case's list, so the new transaction
    /// does not count itself.
    /// </summary>
    private async Task<AccountingTransaction> NewTransactionAsync(CaseFile caseFile)
    {
        var transaction = new AccountingTransaction(caseFile)
        {
            LastChangeTransaction = await currentUserTransaction.CreateOrGetCurrentUserTransactionAsync(),
            AccountingTransactionNumber = $"{caseFile.CaseFileNumber}-{NextTransactionNumber(caseFile)}"
        };
        caseFile.AccountingTransactions.Add(transaction);
        db.Add(transaction);
        return transaction;
    }

    /// <summary>
    /// Takes the larger of the case's transaction count and the highest numeric suffix after the
    /// case number and a dash, plus one; numbers without that prefix or suffix count as 0. With
    /// K1-1, K1-2 and K1-5 the next is 6, and with no transactions it is 1.
    /// </summary>
    private static int NextTransactionNumber(CaseFile caseFile)
    {
        var prefix = $"{caseFile.CaseFileNumber}-";
        var highest = caseFile.AccountingTransactions
            .Select(x => x.AccountingTransactionNumber is string s && s.StartsWith(prefix) && int.TryParse(s.Substring(prefix.Length), out var n) ? n : 0)
            .DefaultIfEmpty(0).Max();
        return Math.Max(caseFile.AccountingTransactions.Count, highest) + 1;
    }

    /// <summary>
    /// A card whose header cannot be built (InvalidOperationException or NullReferenceException) is
    /// described by its type name.
    /// </summary>
    private static string Describe(CaseCard card)
    {
        try
        {
            return card.CaseCardHeader;
        }
        catch (Exception e) when (e is InvalidOperationException or NullReferenceException)
        {
            return card.GetType().Name;
        }
    }

    /// <summary>
    /// An assessment whose approval cannot be determined is treated as unapproved and adds nothing
    /// to the awarded amounts.
    /// </summary>
    private static bool IsApproved(DamageAssessmentCaseCard assessment)
    {
        try
        {
            return assessment.IsApproved();
        }
        catch (InvalidOperationException)
        {
            return false;
        }
    }
}
