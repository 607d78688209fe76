/*
 * Maps users, companies and roles. User subtypes share one Users table told apart by UserType,
 * companies by CompanyType, and roles by a RoleScope string with no property behind it. The link
 * rows between users, companies and roles use composite keys. Invitations reach their roles
 * through an InvitationRole join entity.
 */
using Fenrerix.Domain;
using Microsoft.EntityFrameworkCore;

namespace Fenrerix.Server.Data;

public partial class FenrerixDbContext
{
    private static void MapUsers(ModelBuilder b)
    {
        b.Entity<AbstractUser>(x =>
        {
            x.ToTable("Users").HasKey(u => u.UserId);
            // Table-per-hierarchy: the UserType value in a row decides whether it loads as
            // PersonUser, ProfessionalUser or SystemUser.
            x.HasDiscriminator(u => u.UserType)
                .HasValue<PersonUser>(UserType.Person)
                .HasValue<ProfessionalUser>(UserType.Professional)
                .HasValue<SystemUser>(UserType.System);
        });
        // Unique index, so saving a second user with an existing UserKey fails.
        b.Entity<User>().HasIndex(x => x.UserKey).IsUnique();

        b.Entity<Company>().HasDiscriminator(x => x.CompanyType)
            .HasValue<Tenant>(CompanyType.Tenant)
            .HasValue<InsuranceCompany>(CompanyType.InsuranceCompany);

        b.Entity<Role>(x =>
        {
            x.HasKey(r => r.RoleName);
            x.Ignore(r => r.DisplayName);
            // RoleScope is a shadow discriminator. "System" rows load as SystemScopeRole and
            // "LossEventType" rows as LossEventTypeScopeRole.
            x.HasDiscriminator<string>("RoleScope")
                .HasValue<SystemScopeRole>("System")
                .HasValue<LossEventTypeScopeRole>("LossEventType");
        });
        b.Entity<UserCompanyRole>(x =>
        {
            // A user holds a given role at most once per company.
            x.HasKey(r => new { r.UserId, r.CompanyId, r.RoleName });
            x.HasOne(r => r.Role).WithMany().HasForeignKey(r => r.RoleName);
        });
        b.Entity<CompanyScopedRole>(x =>
        {
            x.HasKey(r => new { r.CompanyId, r.RoleName });
            x.HasOne(r => r.Role).WithMany(r => r.CompanyScopedRoles).HasForeignKey(r => r.RoleName);
        });
        b.Entity<UserRole>().HasKey(x => new { x.UserId, x.RoleName });

        // The join rows carry the invitation's company, so they point at the invitation by (InvitationId, InsuranceCompanyId).
        b.Entity<Invitation>().HasMany(x => x.Roles).WithMany().UsingEntity<InvitationRole>(
            r => r.HasOne<Role>().WithMany().HasForeignKey(x => x.RoleName),
            i => i.HasOne<Invitation>().WithMany().HasForeignKey(x => new { x.InvitationId, x.InsuranceCompanyId })
                .HasPrincipalKey(x => new { x.InvitationId, x.InsuranceCompanyId }),
            j => j.HasKey(x => new { x.InvitationId, x.RoleName }));
    }
}
