/*
 * Query over invitations that supports adding and deleting one invitation at a time.
 */
using System.Linq;
using Fenrerix.Domain;

namespace Fenrerix.Data.Repositories;

public interface IInvitationRepository
{
    IQueryable<Invitation> All { get; }
    void Add(Invitation invitation);
    void Delete(Invitation invitation);
}
