using Fenrerix.Domain.CaseCards;

namespace Fenrerix.Domain.Accounting;

/// <summary>
/// Base for entry kinds. Accept dispatches to the visitor overload that matches the concrete type.
/// </summary>
public abstract class AccountingTransactionEntry
{
    public System.Guid CaseFileId { get; set; }

    public System.Guid AccountingTransactionId { get; set; }
    public AccountingTransaction AccountingTransaction { get; set; }

    /// <summary>
    /// Set by AccountingTransaction.AddEntry, starting at 1.
    /// </summary>
    public int EntryNumber { get; set; }
    public decimal Amount { get; set; }

    /// True if the accounting transaction should not be transferred to external accounting system, otherwise, false.
    public bool DisableTransfer { get; set; }

    public abstract void Accept(IAccountingTransactionVisitor visitor);
}
