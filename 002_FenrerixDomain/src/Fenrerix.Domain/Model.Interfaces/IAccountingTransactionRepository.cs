/*
 * Adds and queries accounting transactions. LoadCaseFileAsync separately loads the case file
 * linked to a given transaction.
 */
using System.Linq;
using System.Threading.Tasks;
using Fenrerix.Domain.Accounting;

namespace Fenrerix.Domain;

public interface IAccountingTransactionRepository
{
    void Add(AccountingTransaction accountingTransaction);
    IQueryable<AccountingTransaction> All { get; }
    Task LoadCaseFileAsync(AccountingTransaction transaction);
}
