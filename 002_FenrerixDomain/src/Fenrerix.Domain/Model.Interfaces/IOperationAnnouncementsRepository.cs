/*
 * Operation announcements, exposed as a query through the GetAll property, with single add and
 * remove operations.
 */
using System.Linq;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain;

public interface IOperationAnnouncementsRepository
{
    IQueryable<OperationAnnouncement> GetAll { get; }
    void Add(OperationAnnouncement operationAnnouncement);
    void Remove(OperationAnnouncement operationAnnouncement);
}
