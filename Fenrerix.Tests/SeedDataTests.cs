/*
 * Seeds a fresh in-memory SQLite database twice and checks, through the repositories, the roles,
 * the damage type settings and the system administrator it ends up with.
 */
using Fenrerix.Domain;
using Fenrerix.Domain.Core;
using Fenrerix.Server.Data;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace Fenrerix.Tests;

public class SeedDataTests
{
    [Fact]
    public async Task A_seeded_database_has_the_roles_the_damage_type_settings_and_the_system_administrator()
    {
        // The in-memory database lives only while this connection is open, so both contexts are
        // built on the same opened connection.
        using var connection = new SqliteConnection("DataSource=:memory:");
        connection.Open();
        var options = new DbContextOptionsBuilder<FenrerixDbContext>().UseSqlite(connection).Options;
        using (var db = new FenrerixDbContext(options))
        {
            SeedData.Apply(db, "admin-key", "Ada Admin");
            // A second run must add nothing; the counts below would grow if seeding duplicated
            // rows.
            SeedData.Apply(db, "admin-key", "Ada Admin");
        }

        using var context = new FenrerixDbContext(options);
        var roles = new RoleRepository(context);
        Assert.Equal(2 + 4 * 4, roles.GetRoles().Count());
        Assert.Equal(BaseRole.CaseWorker, roles.GetRoles().CaseWorker(LossEventType.Flood).BaseRole);
        Assert.Equal(8, roles.GetRolesGrantableInInvitation().Count());

        var settings = new LossEventTypeDamageTypeRepository(context).GetAll().ToList();
        Assert.Equal(4 * Enum.GetValues<DamageType>().Length, settings.Count);
        Assert.DoesNotContain(settings, x => x.LossEventType == LossEventType.Unknown);
        // Null stands for no earlier payments; a 50000 loss with the minimum enforced gives a
        // 10000 deductible.
        Assert.Equal(10_000m, settings.Single(x => x is { LossEventType: LossEventType.StormSurge, DamageType: DamageType.Building })
            .DeductibleRule.CalculateDeductible(50_000m, null, enforceMinimumDeductible: true));

        var users = new UserRepository(context);
        var admin = users.GetUsersIncludingAllRoles().Single(x => x.UserKey == "admin-key");
        Assert.Equal("Ada Admin", admin.Name);
        Assert.True(admin.IsSystemAdministrator);
        // The administrator holds exactly one company role, in the company with the seeded CVR
        // number.
        Assert.Equal(SeedData.SelderixCvr, admin.UserCompanyRoles.Single().Company.CvrNumber);
        Assert.NotNull(await users.GetSystemUserAsync());
    }
}
