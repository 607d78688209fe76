/*
 * Loads one accounting system by its name asynchronously and exposes all accounting systems as a
 * query.
 */
using System.Linq;
using System.Threading.Tasks;
using Fenrerix.Domain.Accounting;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain;

public interface IAccountingSystemRepository
{
    Task<AccountingSystem> GetByNameAsync(string accountingSystemName);
    IQueryable<AccountingSystem> AccountingSystems { get; }
}
