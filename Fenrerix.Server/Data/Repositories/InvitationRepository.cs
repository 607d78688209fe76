/*
 * Queries invitations with their roles and insurance company loaded eagerly, and stages additions
 * and deletions. The roles come through the InvitationRole join mapped in MapUsers.
 */
using Fenrerix.Data.Repositories;
using Fenrerix.Domain;
using Microsoft.EntityFrameworkCore;

namespace Fenrerix.Server.Data;

public class InvitationRepository(FenrerixDbContext db) : IInvitationRepository
{
    public IQueryable<Invitation> All => db.Invitations.Include(x => x.Roles).Include(x => x.InsuranceCompany);

    public void Add(Invitation invitation) => db.Invitations.Add(invitation);

    public void Delete(Invitation invitation) => db.Invitations.Remove(invitation);
}
