/*
 * Seeds a database in two saves: roles, tenants, the system user and the damage-type settings are
 * staged and saved first; then the administrator is found or added and linked to the owner tenant
 * with the system administrator role. The split matters because the second step reads roles and
 * companies through queries, which see saved rows and not staged ones. Every step checks for
 * existing rows, so repeated runs leave data in place.
 */
using Fenrerix.Domain;
using Fenrerix.Domain.Core;

namespace Fenrerix.Server.Data;

/// <summary>
/// What a fresh database needs: the schema, the well-known roles and tenants, the system user, the damage-type settings
/// of each loss event type, and the first system administrator. Running it again adds only what is missing.
/// </summary>
public static class SeedData
{
    public const string SelderixCvr = "30741633";
    public const string FinanstilsynetCvr = "10598184";

    /// <summary>
    /// Unknown gets no roles and no damage-type settings.
    /// </summary>
    private static readonly LossEventType[] LossEventTypes = Enum.GetValues<LossEventType>().Where(x => x != LossEventType.Unknown).ToArray();

    public static void Apply(FenrerixDbContext db, string adminUserKey, string adminName)
    {
        // Creates the schema only when the database does not exist; an existing database is left
        // unchanged.
        db.Database.EnsureCreated();

        // Example: with three loss event types this is 2 + 4 × 3 = 14 roles.
        var roles = new List<Role> { new SystemScopeRole(BaseRole.SystemAdministrator), new SystemScopeRole(BaseRole.LocalAdministrator) };
        foreach (var type in LossEventTypes)
            roles.AddRange([Role.CaseWorker(type), Role.LocalAssessor(type), Role.Supervisor(type), Role.CentralAssessor(type)]);
        // Existing role names are read once; roles are matched by RoleName only.
        var roleNames = db.Roles.Select(x => x.RoleName).ToList();
        db.Roles.AddRange(roles.Where(x => !roleNames.Contains(x.RoleName)));

        AddTenantIfMissing(db, SelderixCvr, "Selderix", isOwner: true);
        AddTenantIfMissing(db, FinanstilsynetCvr, "Finanstilsynet", isOwner: false);

        if (!db.Set<SystemUser>().Any())
            db.Add(new SystemUser());

        // One existence query per loss event type and damage type pair; each pair is visited once,
        // so staged rows are not duplicated.
        foreach (var type in LossEventTypes)
        foreach (var damageType in Enum.GetValues<DamageType>())
            if (!db.LossEventTypeDamageTypes.Any(x => x.LossEventType == type && x.DamageType == damageType))
                db.LossEventTypeDamageTypes.Add(DamageTypeSettings(type, damageType));

        db.SaveChanges();

        // The given name is used only when the administrator is created; an existing one keeps its
        // name.
        var admin = db.Users.SingleOrDefault(x => x.UserKey == adminUserKey);
        if (admin == null)
        {
            admin = new ProfessionalUser { UserKey = adminUserKey, Name = adminName };
            db.Users.Add(admin);
        }
        var selderix = db.Companies.Selderix();
        var systemAdministrator = db.Roles.SystemAdministrator();
        // The link is added only when the administrator lacks the system administrator role in the
        // owner tenant.
        if (!db.UserCompanyRoles.Any(x => x.UserId == admin.UserId && x.CompanyId == selderix.CompanyId && x.RoleName == systemAdministrator.RoleName))
            db.UserCompanyRoles.Add(new UserCompanyRole { User = admin, Company = selderix, Role = systemAdministrator });

        db.SaveChanges();
    }

    /// <summary>A tenth of the loss as deductible, within a minimum and a maximum; facility buildings carry more.</summary>
    private static LossEventTypeDamageType DamageTypeSettings(LossEventType lossEventType, DamageType damageType)
    {
        var facility = damageType == DamageType.FacilityBuilding;
        return new LossEventTypeDamageType
        {
            LossEventType = lossEventType,
            DamageType = damageType,
            StandardDeductiblePercent = 0.10m,
            MinDeductibleAmount = facility ? 25_000m : 10_000m,
            MaxDeductibleAmount = facility ? 250_000m : 100_000m,
            InitialExpectedDamageAssessment = facility ? 200_000m : 100_000m
        };
    }

    private static void AddTenantIfMissing(FenrerixDbContext db, string cvr, string name, bool isOwner)
    {
        // Any company with the CVR number blocks the tenant, not only an existing tenant.
        if (!db.Companies.Any(x => x.CvrNumber == cvr))
            db.Tenants.Add(new Tenant { CvrNumber = cvr, Name = name, IsOwner = isOwner });
    }
}
