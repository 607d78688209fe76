/*
 * Exercises the administration of insurance companies and loss events end to end: each test signs
 * in as some role, drives the client's own services against a real server and checks what comes
 * back, including status codes and server messages on refusals. All tests in the class share one
 * server fixture and its database, so rows from one test stay visible to the others. To keep
 * searches and counts apart, each test uses its own search words, CVR numbers and user names.
 * Users with particular roles are written straight into the database through a service scope
 * before they sign in, and case-file references are created the same way.
 */
using System.Net;
using System.Net.Http.Json;
using Fenrerix.Client.Services;
using Fenrerix.Domain;
using Fenrerix.Domain.CaseCards;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Server.Authentication;
using Fenrerix.Server.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Fenrerix.Tests;

/// <summary>
/// The administration of insurance companies (/admin/forsikringsselskaber) and loss events (/admin/haendelser),
/// through the client's own services against the real server.
/// </summary>
public class AdministrationCompanyAndLossEventTests : IClassFixture<FenrerixServer>
{
    private readonly FenrerixServer _server;

    public AdministrationCompanyAndLossEventTests(FenrerixServer server) => _server = server;

    [Fact]
    public async Task The_administrator_creates_and_edits_an_insurance_company_and_a_taken_CVR_is_refused()
    {
        // A CVR is unique before the company exists; after Add the same CVR must be refused, which
        // the test checks further down with a second model.
        var companies = new InsuranceCompanyService(await _server.SignInAdministrator());
        var company = Company("Havbrand Forsikring", "41000001");
        Assert.True(await companies.IsCvrUnique(company));
        await companies.Add(company);

        // The search term is lower case while the stored name is not, so the search must ignore
        // case for Single to pass.
        var (found, pagination) = await companies.GetInsuranceCompaniesAsync("api/InsuranceCompanies?searchTerm=havbrand");
        var created = Assert.Single(found);
        Assert.Equal("Taastrup Hovedgade 86", created.Address);
        Assert.Equal(1, pagination.TotalCount);
        created.Name = "Havbrand Forsikring A/S";
        created.IsActive = false;
        await companies.Modify(created);
        // The edited company still carries its own CVR, yet the check returns true, so the
        // uniqueness check must leave out the company's own record.
        Assert.True(await companies.IsCvrUnique(created));

        var (edited, _) = await companies.GetInsuranceCompaniesAsync("api/InsuranceCompanies?searchTerm=havbrand");
        Assert.Equal("Havbrand Forsikring A/S", Assert.Single(edited).Name);
        // A new model with the same CVR is refused both by the check and by Add; the conflict
        // message names the company under its edited name.
        var twin = Company("Tvilling Forsikring", "41000001");
        Assert.False(await companies.IsCvrUnique(twin));
        var refused = await Assert.ThrowsAsync<SytenexClientException>(() => companies.Add(twin));
        Assert.Equal(HttpStatusCode.Conflict, refused.StatusCode);
        Assert.Equal("CVR-nummeret 41000001 er allerede registreret for Havbrand Forsikring A/S.", refused.Message);
    }

    [Fact]
    public async Task A_supervisor_creates_a_loss_event_with_postcodes_and_finds_it_by_search_postcode_and_type()
    {
        // This supervisor role covers Flood only, which is the type of the event being created.
        var lossEvents = new LossEventService(await SignInWithRoles("Sanne Tilsyn", RoleNames.Supervisor(LossEventType.Flood)));
        await lossEvents.Add(LossEvent("Skybrud Vestegnen", LossEventType.Flood, "2630, 2640-2655"));

        // The second argument is a postcode filter, which is null here, so only the search term
        // narrows the list.
        var bySearch = await lossEvents.GetLossEventsAsync("vestegnen", null, [], "Title", false, 30, 1);
        var created = Assert.Single(bySearch.Items);
        Assert.Equal("2630, 2640-2655", created.AffectedZipCodes);
        // 2650 lies inside the range 2640-2655, so the event matches; 2656 lies one past the end
        // of that range, so the next search finds nothing.
        Assert.Single((await lossEvents.GetLossEventsAsync("vestegnen", "2650", ["Flood"], "EventDate", true, 30, 1)).Items);
        Assert.Empty((await lossEvents.GetLossEventsAsync("vestegnen", "2656", [], "EventDate", true, 30, 1)).Items);

        // After the postcodes are cut down to 2630, the same search for 2650 must come back empty,
        // so the server rereads the edited field rather than a copy from creation.
        created.AffectedZipCodes = "2630";
        await lossEvents.Modify(created);
        Assert.Empty((await lossEvents.GetLossEventsAsync("vestegnen", "2650", [], "EventDate", true, 30, 1)).Items);
    }

    [Fact]
    public async Task Only_a_supervisor_deletes_a_loss_event_and_only_while_no_case_file_refers_to_it()
    {
        var supervisor = new LossEventService(await SignInWithRoles("Svend Tilsyn", RoleNames.Supervisor(LossEventType.StormSurge)));
        var administrator = new LossEventService(await _server.SignInAdministrator());
        await supervisor.Add(LossEvent("Stormflod Køge Bugt", LossEventType.StormSurge, "4600"));
        await supervisor.Add(LossEvent("Stormflod Vadehavet", LossEventType.StormSurge, "6700-6799"));
        var used = await Single(supervisor, "Køge Bugt");
        var unused = await Single(supervisor, "Vadehavet");
        // Only the Køge Bugt event gets a case file that points at it; the Vadehavet event stays
        // free.
        await ReferFromCaseFile(used.LossEventId);

        // Deletion is refused while a case file declares the event, and the server answers 409
        // with a message, not 403.
        Assert.False(await supervisor.IsDeletable(used.LossEventId));
        var inUse = await Assert.ThrowsAsync<SytenexClientException>(() => supervisor.Delete(used.LossEventId));
        Assert.Equal(HttpStatusCode.Conflict, inUse.StatusCode);
        Assert.StartsWith("Hændelsen kan ikke slettes", inUse.Message);
        // For the administrator the unused event counts as deletable, yet Delete answers 403:
        // IsDeletable looks only at references, while Delete also needs a supervisor.
        Assert.True(await administrator.IsDeletable(unused.LossEventId));
        var notSupervisor = await Assert.ThrowsAsync<SytenexClientException>(() => administrator.Delete(unused.LossEventId));
        Assert.Equal(HttpStatusCode.Forbidden, notSupervisor.StatusCode);

        await supervisor.Delete(unused.LossEventId);
        Assert.Empty((await supervisor.GetLossEventsAsync("Vadehavet", null, [], "Title", false, 30, 1)).Items);
    }

    [Fact]
    public async Task A_citizen_is_refused_the_administration_of_companies_and_loss_events()
    {
        // A signed-in citizen gets 403 on every route here, while a client with no sign-in at all
        // gets 401, as the last assertion checks.
        var citizen = await _server.SignInCitizen("0101801299", "Bente Borger");

        Assert.Equal(HttpStatusCode.Forbidden, (await citizen.GetAsync("api/InsuranceCompanies")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await citizen.GetAsync("api/LossEvents?pageNumber=1")).StatusCode);
        var refused = await Assert.ThrowsAsync<SytenexClientException>(
            () => new LossEventService(citizen).Add(LossEvent("Tørke", LossEventType.Drought, null)));
        Assert.Equal(HttpStatusCode.Forbidden, refused.StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await _server.Anonymous().GetAsync("api/InsuranceCompanies/Infos")).StatusCode);
    }

    [Fact]
    public async Task A_supervisor_manages_the_types_of_their_roles_and_the_administrator_all_but_unknown()
    {
        var supervisor = new LossEventService(await SignInWithRoles("Tove Tilsyn", RoleNames.Supervisor(LossEventType.Drought)));
        var administrator = new LossEventService(await _server.SignInAdministrator());

        // The supervisor gets only the type of their one role; the administrator gets four types
        // in this fixed order, with Unknown left out.
        Assert.Equal([LossEventType.Drought], await supervisor.GetManageableLossEventTypes());
        Assert.Equal([LossEventType.StormSurge, LossEventType.Flood, LossEventType.Drought, LossEventType.Terror],
            await administrator.GetManageableLossEventTypes());
    }

    [Fact]
    public async Task A_supervisor_may_not_create_or_list_loss_events_of_another_type()
    {
        var administrator = new LossEventService(await _server.SignInAdministrator());
        var supervisor = new LossEventService(await SignInWithRoles("Tage Tilsyn", RoleNames.Supervisor(LossEventType.Drought)));
        // The administrator creates a Terror event so that there is something the Drought
        // supervisor must not see.
        await administrator.Add(LossEvent("Terror Nørreport", LossEventType.Terror, "1000-1499"));

        var refused = await Assert.ThrowsAsync<SytenexClientException>(() => supervisor.Add(LossEvent("Terror igen", LossEventType.Terror, null)));
        Assert.Equal(HttpStatusCode.Forbidden, refused.StatusCode);
        Assert.Equal("Du kan ikke administrere hændelser af typen Terror.", refused.Message);
        // The Terror event exists, but the supervisor's list is filtered to their own types, so
        // the search comes back empty.
        Assert.Empty((await supervisor.GetLossEventsAsync("Nørreport", null, [], "Title", false, 30, 1)).Items);
    }

    [Fact]
    public async Task A_loss_event_whose_claims_deadline_is_before_the_event_is_refused_with_the_models_message()
    {
        var administrator = new LossEventService(await _server.SignInAdministrator());
        var lossEvent = LossEvent("Baglæns", LossEventType.Flood, null);
        // With the event two days back, the deadline becomes three days back, one day before the
        // event, which breaks the model's rule.
        lossEvent.ClaimsFilingDeadline = lossEvent.EventDate.AddDays(-1);

        var refused = await Assert.ThrowsAsync<SytenexClientException>(() => administrator.Add(lossEvent));

        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
        Assert.Equal("Anmeldelsesfrist kan ikke være før hændelse dato", refused.Message);
    }

    [Fact]
    public async Task The_status_filter_keeps_active_or_deactivated_companies()
    {
        var companies = new InsuranceCompanyService(await _server.SignInAdministrator());
        await companies.Add(Company("Statusprøve Aktiv", "41000011"));
        var deactivated = Company("Statusprøve Lukket", "41000012");
        deactivated.IsActive = false;
        await companies.Add(deactivated);

        // The status parameter can be repeated: Aktiv alone keeps the active company, and Aktiv
        // together with Deaktiveret keeps both.
        var (active, _) = await companies.GetInsuranceCompaniesAsync("api/InsuranceCompanies?searchTerm=statusprøve&status=Aktiv");
        var (both, _) = await companies.GetInsuranceCompaniesAsync("api/InsuranceCompanies?searchTerm=statusprøve&status=Aktiv&status=Deaktiveret");

        Assert.Equal("Statusprøve Aktiv", Assert.Single(active).Name);
        Assert.Equal(2, both.Count);
    }

    [Fact]
    public async Task A_CVR_number_of_the_platforms_own_organisation_is_not_unique()
    {
        var companies = new InsuranceCompanyService(await _server.SignInAdministrator());

        // No insurance company with this CVR is added, yet the check returns false, because the
        // CVR belongs to the seeded organisation.
        Assert.False(await companies.IsCvrUnique(Company("Selderix Forsikring", SeedData.SelderixCvr)));
    }

    [Fact]
    public async Task Companies_are_paged_and_ordered_by_name_the_Danish_way()
    {
        var companies = new InsuranceCompanyService(await _server.SignInAdministrator());
        // The CVR numbers run 41000020 to 41000022 here and 41000100 to 41000130 below, so they
        // never clash with the other tests' numbers.
        foreach (var (name, i) in new[] { "Sideprøve Ørsted", "Sideprøve Zealand", "Sideprøve Alm" }.Select((x, i) => (x, i)))
            await companies.Add(Company(name, $"4100002{i}"));
        for (var i = 0; i < 31; i++)
            await companies.Add(Company($"Fyld {i:00}", $"410001{i:00}"));

        // In the Danish alphabet Ø comes after Z, so a descending sort gives Ørsted, Zealand, Alm;
        // a sort that treated Ø as O would put Ørsted between the other two.
        var (page, pagination) = await companies.GetInsuranceCompaniesAsync("api/InsuranceCompanies?searchTerm=Sideprøve&orderBy=Name&orderDesc=True");
        // The request gives no page size, and the assertion expects 30, so 30 is the server's
        // default; 31 Fyld companies fill page 1 and spill one onto page 2, which has a previous
        // page.
        var (_, all) = await companies.GetInsuranceCompaniesAsync("api/InsuranceCompanies?pageNumber=2&searchTerm=Fyld");

        Assert.Equal(["Sideprøve Ørsted", "Sideprøve Zealand", "Sideprøve Alm"], page.Select(x => x.Name));
        Assert.Equal((1, 1, false), (pagination.CurrentPage, pagination.TotalPages, pagination.HasNext));
        Assert.Equal((2, 30, 2, true), (all.CurrentPage, all.PageSize, all.TotalPages, all.HasPrevious));
    }

    [Fact]
    public async Task A_companys_caseworkers_and_local_assessors_are_its_users_with_that_role_for_the_event_type()
    {
        var administrator = new InsuranceCompanyService(await _server.SignInAdministrator());
        await administrator.Add(Company("Rollefordeling Forsikring", "41000031"));
        var companyId = (await administrator.GetInsuranceCompanyInfoByCvr("41000031")).InsuranceCompanyId;
        // Both users belong to the new company, each with a Flood role, so the role lists for
        // Flood each hold exactly one name.
        var caseworker = await SignInWithRolesIn(companyId, "Carl Sagsbehandler", RoleNames.CaseWorker(LossEventType.Flood));
        await SignInWithRolesIn(companyId, "Lise Taksator", RoleNames.LocalAssessor(LossEventType.Flood));

        Assert.Equal(["Carl Sagsbehandler"], (await administrator.GetCaseWorkersByLossEventType(companyId, LossEventType.Flood)).Select(x => x.Name));
        Assert.Equal(["Lise Taksator"], (await administrator.GetLocalAssessorsByLossEventType(companyId, LossEventType.Flood)).Select(x => x.Name));
        Assert.Empty(await administrator.GetCaseWorkersByLossEventType(companyId, LossEventType.StormSurge));
        // The caseworker may file claims only for the company that holds their role, and only for
        // that role's event type.
        Assert.Equal(["Rollefordeling Forsikring"], (await new InsuranceCompanyService(caseworker).CaseWorkerCanFileClaimForCompanies()).Select(x => x.Name));
        Assert.Equal([LossEventType.Flood], await new LossEventService(caseworker).GetCaseWorkerLossEventTypesForCompany(companyId));
    }

    [Fact]
    public async Task A_user_reads_the_loss_event_types_of_all_their_roles()
    {
        var user = new LossEventService(await SignInWithRoles("Carla Central",
            RoleNames.CentralAssessor(LossEventType.Terror), RoleNames.Supervisor(LossEventType.StormSurge)));

        // Readable types combine both roles, while manageable types come only from the supervisor
        // role.
        Assert.Equal([LossEventType.StormSurge, LossEventType.Terror], await user.GetReadableLossEventTypes());
        Assert.Equal([LossEventType.StormSurge], await user.GetManageableLossEventTypes());
    }

    /// <summary>
    /// Every company gets the same address, which the first test reads back to confirm a round
    /// trip.
    /// </summary>
    private static InsuranceCompanyModel Company(string name, string cvr) => new()
    {
        Name = name, CvrNumber = cvr, Address = "Taastrup Hovedgade 86", PostalCode = "2630", City = "Taastrup",
        PhoneNumber = "43581000", EmailAddress = "kontakt@example.dk", Website = "https://example.dk", IsActive = true
    };

    /// <summary>
    /// The event date lies two days back and the deadline about three months ahead, so the model
    /// passes validation unless a test moves the deadline.
    /// </summary>
    private static LossEventModel LossEvent(string title, LossEventType type, string? zipCodes) => new()
    {
        Title = title, LossEventType = type, EventDate = DateTime.Today.AddDays(-2),
        ClaimsFilingDeadline = DateTimeOffset.Now.Date.AddMonths(3), AffectedZipCodes = zipCodes
    };

    /// <summary>
    /// Fails the test unless exactly one event matches the search term.
    /// </summary>
    private static async Task<LossEventModel> Single(LossEventService lossEvents, string searchTerm)
        => Assert.Single((await lossEvents.GetLossEventsAsync(searchTerm, null, [], "Title", false, 30, 1)).Items);

    /// <summary>
    /// A professional who holds the roles in the company (the platform's own organisation unless another is given), signed in.
    /// </summary>
    private Task<HttpClient> SignInWithRoles(string name, params string[] roleNames) => SignInWithRolesIn(null, name, roleNames);

    /// <summary>
    /// Creates a professional user under a fixed CVR, with the given roles in the given company, or
    /// in the seeded organisation when none is given, and then signs that user in. The user key is
    /// built from the CVR and the name, so each caller passes a name not used elsewhere. The scope
    /// is disposed once the save is done, before sign-in, so the new user and roles are already
    /// stored when the server looks for them.
    /// </summary>
    private async Task<HttpClient> SignInWithRolesIn(Guid? companyId, string name, params string[] roleNames)
    {
        const string cvr = "41999999";
        using (var scope = _server.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<FenrerixDbContext>();
            var company = companyId ?? db.Companies.Selderix().CompanyId;
            var user = new ProfessionalUser { UserKey = Session.ProfessionalUserKey(cvr, name), Name = name, Cvr = cvr, Email = "fag@example.dk" };
            user.UserCompanyRoles.AddRange(roleNames.Select(role => new UserCompanyRole { User = user, CompanyId = company, RoleName = role }));
            scope.ServiceProvider.GetRequiredService<IUserRepository>().AddUser(user);
            await db.SaveChangesAsync();
        }
        return await _server.SignInProfessional(cvr, name);
    }

    /// <summary>
    /// A case file whose loss event case card declares the loss event.
    /// </summary>
    private async Task ReferFromCaseFile(Guid lossEventId)
    {
        // Writes the case file straight to the database, with a system-user transaction as the
        // card's last change, so that the loss event counts as referenced.
        using var scope = _server.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<FenrerixDbContext>();
        var transaction = new UserTransaction { UserId = AbstractUser.SystemUserId, Timestamp = DateTimeOffset.Now };
        var caseFile = new CaseFile { CaseFileNumber = "N-25-09001" };
        caseFile.LossEventCaseCard = new LossEventCaseCard
        {
            CaseFile = caseFile, IsDeclared = true, LossEventId = lossEventId, LastChangeTransaction = transaction
        };
        // The card needs no AddRange entry of its own, because it is reached through the case
        // file's navigation property.
        db.AddRange(transaction, caseFile);
        await db.SaveChangesAsync();
    }
}
