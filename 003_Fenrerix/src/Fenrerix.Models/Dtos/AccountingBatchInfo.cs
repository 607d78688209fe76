using Fenrerix.Domain.Core;

namespace Fenrerix.Models.Dtos;

/// <summary>A batch of transactions sent to an accounting system (DTO of the domain's AccountingBatch).</summary>
public class AccountingBatchInfo
{
    public Guid BatchId { get; set; }
    public string? AccountingSystemName { get; set; }
    public int? BatchNumber { get; set; }
    public string? Name { get; set; }
    public DateTimeOffset Created { get; set; }
    public DateTimeOffset? Completed { get; set; }
    public AccountingBatchStatus Status { get; set; }
    public string? StatusMessage { get; set; }

    /// <summary>The domain's AccountingTransactionCount.</summary>
    public int TransactionCount { get; set; }

    /// <summary>The domain's GenJournalLineCount.</summary>
    public int TransactionLineCount { get; set; }
}

/// <summary>What the list of accounting batches can be filtered by.</summary>
public class AccountingBatchesInfo
{
    public IEnumerable<string> AccountingSystemNames { get; set; } = [];
    public int MinYear { get; set; }
    public int MaxYear { get; set; }
}
