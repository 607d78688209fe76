/*
 * Query over accounting batches. AddNew creates a batch for an accounting system and an
 * environment identifier and returns it.
 */
using System.Linq;
using Fenrerix.Domain.Accounting;

namespace Fenrerix.Domain;

public interface IAccountingBatchRepository
{
    IQueryable<AccountingBatch> AccountingBatches { get; }

    AccountingBatch AddNew(AccountingSystem accountingSystem, string environmentIdentifier);
}
