/*
 * Exposes operation announcements as a query through the GetAll property, and stages additions and
 * removals on the shared context for the caller to save.
 */
using Fenrerix.Domain;

namespace Fenrerix.Server.Data;

public class OperationAnnouncementsRepository(FenrerixDbContext db) : IOperationAnnouncementsRepository
{
    public IQueryable<OperationAnnouncement> GetAll => db.OperationAnnouncements;

    public void Add(OperationAnnouncement operationAnnouncement) => db.OperationAnnouncements.Add(operationAnnouncement);

    public void Remove(OperationAnnouncement operationAnnouncement) => db.OperationAnnouncements.Remove(operationAnnouncement);
}
