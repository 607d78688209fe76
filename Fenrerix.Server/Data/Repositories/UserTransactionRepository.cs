using Fenrerix.Domain;
using Microsoft.EntityFrameworkCore;

namespace Fenrerix.Server.Data;

public class UserTransactionRepository(FenrerixDbContext db) : IUserTransactionRepository
{
    /// <summary>
    /// Records a change made now by the user. Only the user's id is set, so a user object that the context does not
    /// track (such as <see cref="User.SystemUser"/>) is not inserted along with it.
    /// </summary>
    public UserTransaction Add(AbstractUser getCurrentUser)
    {
        var transaction = new UserTransaction
        {
            UserTransactionId = Guid.NewGuid(),
            UserId = getCurrentUser.UserId,
            Timestamp = DateTimeOffset.Now
        };
        db.UserTransactions.Add(transaction);
        return transaction;
    }

    /// <summary>
    /// The transaction that made a version starting at this time: the last one at or before it (UTC unless the kind says local).
    /// Stored times keep 0.1 ms, so the bound is the start of the next 0.1 ms.
    /// </summary>
    public UserTransaction GetByPeriodStart(DateTime periodStart)
    {
        var at = periodStart.Kind == DateTimeKind.Local
            ? new DateTimeOffset(periodStart)
            : new DateTimeOffset(DateTime.SpecifyKind(periodStart, DateTimeKind.Utc));
        return db.UserTransactions.Include(x => x.User)
            .Where(x => x.Timestamp < at.AddTicks(1000))
            .OrderByDescending(x => x.Timestamp)
            .FirstOrDefault();
    }

    public UserTransaction GetByUserTransactionId(Guid userTransactionId)
        => db.UserTransactions.Include(x => x.User).SingleOrDefault(x => x.UserTransactionId == userTransactionId);
}
