/*
 * Ties a creditor number to an accounting batch under an entry number. The creditor handle itself
 * is optional.
 */
namespace Fenrerix.Domain.Accounting;

public class BlockCreditorTransactionEntry
{
    public int CreditorNumber { get; set; }
    public CreditorHandle? Creditor { get; set; }

    public System.Guid BatchId { get; set; }
    public AccountingBatch Batch { get; set; }

    public int EntryNumber { get; set; }
}
