/*
 * Finds the single accounting system linked to a loss event type. SingleAsync throws when no
 * system matches or when several do.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Fenrerix.Domain.Accounting;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain;

public static class AccountingSystemExtensions
{
    public static async Task<AccountingSystem> SingleByLossEventTypeAsync(this IQueryable<AccountingSystem> source,
        LossEventType lossEventType)
    {
        return await source.SingleAsync(x => x.AccountingSystemLossEventTypes.Any(y => y.LossEventType == lossEventType));
    }
}
