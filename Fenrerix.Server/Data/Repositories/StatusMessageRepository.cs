using Fenrerix.Domain;
using Microsoft.EntityFrameworkCore;

namespace Fenrerix.Server.Data;

/// <summary>
/// The stored status messages of the case files. Changes are staged in the request's context and saved by the caller;
/// a case file's messages may be staged more than once before that save (one domain event after another).
/// </summary>
public class StatusMessageRepository(FenrerixDbContext db) : IStatusMessageRepository
{
    public IQueryable<StatusMessage> StatusMessages => db.StatusMessages;

    /// <summary>
    /// The stored messages of the case file together with the ones staged in this context and not yet saved.
    /// </summary>
    public IEnumerable<StatusMessage> GetForCaseFile(Guid caseFileId)
    {
        db.StatusMessages.Where(x => x.CaseFileId == caseFileId).Load();
        return db.StatusMessages.Local.Where(x => x.CaseFileId == caseFileId).ToList();
    }

    public void AddRange(IEnumerable<StatusMessage> statusMessages)
    {
        foreach (var message in statusMessages)
        {
            // A message removed earlier in this context comes back as the row it was.
            var removed = db.ChangeTracker.Entries<StatusMessage>()
                .FirstOrDefault(x => x.State == EntityState.Deleted && x.Entity.Equals(message));
            if (removed == null)
            {
                db.StatusMessages.Add(message);
                continue;
            }
            var notificationsSent = removed.Entity.NotificationsSent;
            removed.CurrentValues.SetValues(message);
            removed.Entity.NotificationsSent = notificationsSent;
            removed.State = EntityState.Modified;
        }
    }

    public void RemoveRange(IEnumerable<StatusMessage> statusMessages) => db.StatusMessages.RemoveRange(statusMessages);
}
