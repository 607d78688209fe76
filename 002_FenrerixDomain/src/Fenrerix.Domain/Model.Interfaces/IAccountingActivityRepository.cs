/*
 * Query over accounting activities, plus an async lookup of the activity code for an accounting
 * system name and an activity type.
 */
using System.Linq;
using System.Threading.Tasks;
using Fenrerix.Domain.Accounting;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain;

public interface IAccountingActivityRepository
{
    Task<int> GetActivityCode(string accountingSystemName, ActivityType activityType);
    IQueryable<AccountingActivity> AccountingActivities { get; }
}
