/*
 * Groups numbered entries for one case file into a single accounting transaction and lets a
 * visitor walk through them. The case file constructor assigns a fresh transaction id and an empty
 * entry list. AddEntry then stamps each entry with that transaction id and case file id. Accept
 * calls the visitor's begin hook, then each entry in list order, then the end hook.
 */
using System.Collections.Generic;
using Fenrerix.Domain.CaseCards;

namespace Fenrerix.Domain.Accounting;

public class AccountingTransaction : ILastChanged
{
    public System.Guid CaseFileId { get; set; }
    public System.Guid AccountingTransactionId { get; set; }
    public string? AccountingTransactionNumber { get; set; }
    public IList<AccountingTransactionEntry> Entries { get; set; }
    public System.Guid UserTransactionId { get; set; }
    public UserTransaction LastChangeTransaction { get; set; }
    public CaseFile CaseFile { get; set; }
    public System.Guid? BatchId { get; set; }
    /// Optional global batch of all sent transactions in this AccoutingBatch
    public AccountingBatch? Batch { get; set; }

    /// <summary>
    /// Leaves Entries unset, so Entries must be assigned before AddEntry or Accept is used.
    /// </summary>
    public AccountingTransaction()
    {
    }

    public AccountingTransaction(CaseFile caseFile)
    {
        CaseFile = caseFile;
        CaseFileId = caseFile.CaseFileId;
        AccountingTransactionId = System.Guid.NewGuid();
        Entries = new List<AccountingTransactionEntry>();
    }

    public void AddEntry(AccountingTransactionEntry entry)
    {
        entry.AccountingTransactionId = AccountingTransactionId;
        entry.CaseFileId = CaseFileId;
        // Numbering starts at 1 and follows the order of insertion, so the third entry added gets
        // 3. If an entry is removed from Entries directly, the next added entry reuses an existing
        // number.
        entry.EntryNumber = Entries.Count + 1;
        Entries.Add(entry);
    }

    public void Accept(IAccountingTransactionVisitor accountingTransactionVisitor)
    {
        accountingTransactionVisitor.BeginVisit(this);

        foreach (var entry in Entries)
        {
            entry.Accept(accountingTransactionVisitor);
        }

        accountingTransactionVisitor.EndVisit(this);
    }
}
