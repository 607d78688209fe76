/*
 * Tests user, role and invitation administration from end to end against one shared test server.
 * Each test calls the client's service classes with HttpClients signed in as a system
 * administrator, a local administrator, a professional or a citizen. Helpers write companies and
 * role grants straight into the database through scoped services, and they read invitation tokens
 * back out of the mail files that the outbox sender writes. A typical path adds a company, invites
 * or grants a role, takes the token from the newest outbox mail, confirms as the invited
 * professional, and signs in again to read the roles from LoginState. One server instance serves
 * the whole class, so each test uses its own CVR numbers, addresses and names, and searches do not
 * match data left by other tests.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.RegularExpressions;
using Fenrerix.Client.Services;
using Fenrerix.Domain;
using Fenrerix.Domain.Core;
using Fenrerix.Mail;
using Fenrerix.Models;
using Fenrerix.Server.Authentication;
using Fenrerix.Server.Data;
using Fenrerix.Shared;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Fenrerix.Tests;

/// <summary>
/// Users and roles, invitations to companies and accepting them, through the client's services.
/// </summary>
public class AdministrationUsersTests : IClassFixture<FenrerixServer>
{
    /// <summary>
    /// Full role names, which combine the base role and the loss event type. Tests compare these
    /// against RoleName values; display names are checked separately.
    /// </summary>
    private static readonly string CaseWorkerFlood = RoleNames.CaseWorker(LossEventType.Flood);
    private static readonly string CaseWorkerStormSurge = RoleNames.CaseWorker(LossEventType.StormSurge);

    /// <summary>
    /// Shared by every test in the class through IClassFixture, so database rows and outbox files
    /// pile up across tests and are never reset between them.
    /// </summary>
    private readonly FenrerixServer _server;

    public AdministrationUsersTests(FenrerixServer server) => _server = server;

    [Fact]
    public async Task The_administrator_grants_a_role_and_the_user_has_it_after_signing_in_again()
    {
        var companyId = await AddInsuranceCompany("Tryg Prøve", "11112222");
        // The professional signs in once before anything else, because a user row has to exist
        // before the administrator's search can find it.
        await _server.SignInProfessional("11112222", "Lise Lund");
        var users = new UserService(await _server.SignInAdministrator());

        // The name is URL-escaped in the query string. Assert.Single relies on the name being
        // unique across the shared fixture.
        var (found, _) = await users.GetUsersAsync("api/Users?searchTerm=Lise%20Lund");
        var lise = Assert.Single(found);
        Assert.Empty(lise.UserCompanyRoles);
        lise.UserCompanyRoles.Add(new UserCompanyRoleModel { UserId = lise.UserId, CompanyId = companyId, RoleName = CaseWorkerFlood });
        // The whole role list is sent back, so adding one entry grants that role.
        await users.UpdateUserWithRolesAsync(lise);

        // The new role is checked after a fresh sign-in, because the roles in LoginState come from
        // signing in.
        var state = await LoginState(await _server.SignInProfessional("11112222", "Lise Lund"));
        // LoginState lists base role names such as CaseWorker. It does not list the full role name
        // with the loss event type that was granted.
        Assert.Equal([nameof(BaseRole.CaseWorker)], state.Roles);
        // The Roles filter takes the full role name, escaped. Each returned role carries a Role
        // with its display name.
        var (withRole, _) = await users.GetUsersAsync($"api/Users?Roles={Uri.EscapeDataString(CaseWorkerFlood)}");
        Assert.Contains(withRole, x => x.UserId == lise.UserId && x.UserCompanyRoles.Single().Role!.DisplayName == "Sagsbehandler - Oversvømmelse");

        // Clearing the list and sending it back removes every grant, and the next sign-in then
        // shows no roles.
        lise.UserCompanyRoles.Clear();
        await users.UpdateUserWithRolesAsync(lise);
        Assert.Empty((await LoginState(await _server.SignInProfessional("11112222", "Lise Lund"))).Roles);
    }

    [Fact]
    public async Task The_administrator_invites_a_caseworker_who_accepts_and_has_the_role_after_signing_in_again()
    {
        var companyId = await AddInsuranceCompany("Codan Prøve", "22223333");
        var administrator = await _server.SignInAdministrator();
        // Both lists checked here are offered to the administrator before inviting: the company
        // must be grantable, and the role must be one that can be granted in an invitation.
        Assert.Contains(await new CompanyService(administrator).GetAllGrantableAsInfo(), x => x.CompanyId == companyId);
        var role = Assert.Single(await new RoleService(administrator).GetRolesGrantableInInvitation(), x => x.RoleName == CaseWorkerStormSurge);
        var invitations = new InvitationService(administrator);

        // The invitation is keyed to an e-mail address and the CVR number that may accept it.
        // Creating it sends a mail, which lands in the outbox folder.
        await invitations.CreateInvitation(new InvitationModel
        {
            Email = "mads@taksering.dk", Cvr = "33334444", CompanyId = companyId, Roles = [role]
        });
        var (listed, _) = await invitations.GetAsync("api/Invitations?searchTerm=mads@taksering.dk");
        Assert.Equal(EmailInvitationStatusType.Sent, Assert.Single(listed).EmailInvitationStatus);
        // The token is read from the mail rather than from the API, the way the invitee would
        // receive it.
        var token = TokenFromOutbox("mads@taksering.dk", "33334444");

        var professional = await _server.SignInProfessional("33334444", "Mads Madsen");
        var accepted = await new InvitationService(professional).ConfirmInvitation("33334444", token);

        Assert.Equal("Codan Prøve", accepted.CompanyName);
        Assert.Equal(["Sagsbehandler - Stormflod"], accepted.Roles.Select(x => x.DisplayName));
        // The granted role reaches LoginState only after the invitee signs in again.
        Assert.Contains(nameof(BaseRole.CaseWorker), (await LoginState(await _server.SignInProfessional("33334444", "Mads Madsen"))).Roles);
        (listed, _) = await invitations.GetAsync("api/Invitations?searchTerm=mads@taksering.dk");
        Assert.Equal(EmailInvitationStatusType.Used, listed.Single().EmailInvitationStatus);
        Assert.Equal("Mads Madsen", listed.Single().User!.Name);
    }

    [Fact]
    public async Task An_expired_or_wrong_token_is_refused_with_its_message()
    {
        var companyId = await AddInsuranceCompany("Alka Prøve", "44440001");
        await Invite("udloebet@example.dk", "44440002", companyId, CaseWorkerFlood);
        var token = TokenFromOutbox("udloebet@example.dk", "44440002");
        // The expiry is moved one minute into the past directly in the database. The scope is
        // disposed before the requests below, so the change is saved first.
        using (var scope = _server.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<FenrerixDbContext>();
            var invitation = await db.Invitations.SingleAsync(x => x.EmailInvitationToken == token);
            invitation.EmailInvitationTokenExpiryTime = DateTimeOffset.Now.AddMinutes(-1);
            await db.SaveChangesAsync();
        }
        var invitee = new InvitationService(await _server.SignInProfessional("44440002", "Ulla Udløb"));

        // Both refusals come back as SytenexClientException carrying the server's message. An
        // expired token and an unknown token get different texts.
        var expired = await Assert.ThrowsAsync<SytenexClientException>(() => invitee.ConfirmInvitation("44440002", token));
        var wrong = await Assert.ThrowsAsync<SytenexClientException>(() => invitee.ConfirmInvitation("44440002", token + "x"));

        Assert.Equal("Invitationen er udløbet. Bed den, der inviterede dig, om at sende den igen.", expired.Message);
        Assert.Equal("Invitationen findes ikke. Brug linket i den nyeste e-mail med invitationen.", wrong.Message);
        // No role may be granted when a confirmation fails.
        Assert.Empty((await LoginState(await _server.SignInProfessional("44440002", "Ulla Udløb"))).Roles);
    }

    [Fact]
    public async Task A_citizen_is_refused_the_administration_of_users_roles_and_invitations()
    {
        var citizen = await _server.SignInCitizen("0101801299", "Bo Borger");

        var users = await Assert.ThrowsAsync<HttpRequestException>(() => new UserService(citizen).GetUsersAsync(null));
        var roles = await Assert.ThrowsAsync<HttpRequestException>(() => new RoleService(citizen).GetRolesAsync());
        var companies = await Assert.ThrowsAsync<HttpRequestException>(() => new CompanyService(citizen).GetAllGrantableAsInfo());
        var invitations = await Assert.ThrowsAsync<HttpRequestException>(() => new InvitationService(citizen).GetAsync("api/Invitations"));

        Assert.All(new[] { users, roles, companies, invitations }, x => Assert.Equal(HttpStatusCode.Forbidden, x.StatusCode));
        Assert.Equal(HttpStatusCode.Unauthorized, (await _server.Anonymous().GetAsync("api/Users")).StatusCode);
        // Confirming also requires sign-in, so a bare link with any token is refused before the
        // token is looked at.
        Assert.Equal(HttpStatusCode.Unauthorized, (await _server.Anonymous().PostAsync("api/Invitations/12345678/confirm?token=x", null)).StatusCode);
    }

    [Fact]
    public async Task A_local_administrator_sees_grants_and_invites_only_in_their_own_company_and_only_caseworker_and_assessor_roles()
    {
        var own = await AddInsuranceCompany("Egen Forsikring", "55550001");
        var other = await AddInsuranceCompany("Anden Forsikring", "55550002");
        // These three sign-ins create the user rows that Grant looks up through UserId. Grant
        // fails if no user row exists for the key.
        await _server.SignInProfessional("55550001", "Lone Lokal");
        await _server.SignInProfessional("55550001", "Kim Kollega");
        await _server.SignInProfessional("55550002", "Frede Fremmed");
        // These grants are written to the database directly, bypassing the API rules, to set up
        // the local administrator and the two other users.
        await Grant("55550001", "Lone Lokal", own, RoleNames.LocalAdministrator());
        await Grant("55550001", "Kim Kollega", own, CaseWorkerFlood);
        await Grant("55550002", "Frede Fremmed", other, CaseWorkerFlood);
        var localAdministrator = await _server.SignInProfessional("55550001", "Lone Lokal");
        var users = new UserService(localAdministrator);

        // A local administrator sees only users who hold a role in their own company. The user in
        // the other company is left out, and ordering by Name puts the colleague first.
        var (visible, _) = await users.GetUsersAsync("api/Users?orderBy=Name");
        Assert.Equal(["Kim Kollega", "Lone Lokal"], visible.Select(x => x.Name));
        Assert.Equal([own], (await new CompanyService(localAdministrator).GetAllGrantableAsInfo()).Select(x => x.CompanyId));
        // A local administrator may grant local assessor roles but not the local administrator or
        // supervisor roles.
        var grantable = (await new RoleService(localAdministrator).GetRolesGrantableByCurrentUser()).Select(x => x.RoleName).ToList();
        Assert.Contains(RoleNames.LocalAssessor(LossEventType.Drought), grantable);
        Assert.DoesNotContain(RoleNames.LocalAdministrator(), grantable);
        Assert.DoesNotContain(RoleNames.Supervisor(LossEventType.Flood), grantable);

        var kim = visible.Single(x => x.Name == "Kim Kollega");
        kim.UserCompanyRoles.Add(new UserCompanyRoleModel { UserId = kim.UserId, CompanyId = own, RoleName = RoleNames.LocalAssessor(LossEventType.Flood) });
        // This update succeeds because local assessor is a role the local administrator may grant
        // in their own company.
        await users.UpdateUserWithRolesAsync(kim);
        kim.UserCompanyRoles.Add(new UserCompanyRoleModel { UserId = kim.UserId, CompanyId = own, RoleName = RoleNames.Supervisor(LossEventType.Flood) });
        var supervisor = await Assert.ThrowsAsync<SytenexClientException>(() => users.UpdateUserWithRolesAsync(kim));
        // The refused supervisor entry is removed first, so the next refusal is caused only by the
        // other company.
        kim.UserCompanyRoles.RemoveAt(kim.UserCompanyRoles.Count - 1);
        kim.UserCompanyRoles.Add(new UserCompanyRoleModel { UserId = kim.UserId, CompanyId = other, RoleName = CaseWorkerFlood });
        var otherCompany = await Assert.ThrowsAsync<SytenexClientException>(() => users.UpdateUserWithRolesAsync(kim));
        // A model is built by hand for the user in the other company, because that user is absent
        // from this administrator's list. Updating them gives 404 instead of 403.
        var frede = new UserModel { UserId = await UserId("55550002", "Frede Fremmed"), Name = "Frede Fremmed" };
        var notVisible = await Assert.ThrowsAsync<SytenexClientException>(() => users.UpdateUserWithRolesAsync(frede));
        var caseWorker = await Role(localAdministrator, CaseWorkerFlood);
        // Inviting into a company other than one's own is refused with 403, even with a role the
        // local administrator may grant.
        var invitation = await Assert.ThrowsAsync<SytenexClientException>(() => new InvitationService(localAdministrator).CreateInvitation(
            new InvitationModel { Email = "x@example.dk", Cvr = "55550003", CompanyId = other, Roles = [caseWorker] }));

        Assert.Equal((HttpStatusCode.Forbidden, "Du kan ikke tildele eller fjerne rollen Tilsyn - Oversvømmelse."), (supervisor.StatusCode, supervisor.Message));
        Assert.Equal((HttpStatusCode.Forbidden, "Du kan ikke tildele eller fjerne roller i dette selskab."), (otherCompany.StatusCode, otherCompany.Message));
        Assert.Equal((HttpStatusCode.NotFound, "Brugeren findes ikke."), (notVisible.StatusCode, notVisible.Message));
        Assert.Equal((HttpStatusCode.Forbidden, "Du kan ikke invitere til dette selskab."), (invitation.StatusCode, invitation.Message));
        var (kimNow, _) = await users.GetUsersAsync("api/Users?searchTerm=Kim%20Kollega");
        // Only the caseworker role from Grant and the local assessor role from the one accepted
        // update remain. They are sorted so the comparison does not depend on order.
        Assert.Equal([CaseWorkerFlood, RoleNames.LocalAssessor(LossEventType.Flood)], kimNow.Single().UserCompanyRoles.Select(x => x.RoleName).Order());
    }

    [Fact]
    public async Task Only_the_invited_cvr_accepts_a_resent_invitation_replaces_the_link_and_a_used_one_is_kept()
    {
        var companyId = await AddInsuranceCompany("Topdanmark Prøve", "66660001");
        var invitations = new InvitationService(await _server.SignInAdministrator());
        await Invite("gensendt@example.dk", "66660002", companyId, RoleNames.LocalAssessor(LossEventType.Terror));
        var firstToken = TokenFromOutbox("gensendt@example.dk", "66660002");
        var invitationId = (await invitations.GetAsync("api/Invitations?searchTerm=gensendt@example.dk")).Entities.Single().InvitationId;

        // This professional signs in under a different CVR from the invited one. The refusal is
        // 403, and its message names the invited CVR.
        var someoneElse = new InvitationService(await _server.SignInProfessional("66669999", "Anders Andet"));
        var otherCvr = await Assert.ThrowsAsync<SytenexClientException>(() => someoneElse.ConfirmInvitation("66660002", firstToken));
        // Resending issues a new token and mails it. TokenFromOutbox then picks this newer mail to
        // the same address.
        await invitations.ResendInvitation(invitationId);
        var secondToken = TokenFromOutbox("gensendt@example.dk", "66660002");
        var invitee = new InvitationService(await _server.SignInProfessional("66660002", "Gitte Gensendt"));
        // The first token no longer exists after the resend, so it gets 404 rather than an expiry
        // message.
        var oldLink = await Assert.ThrowsAsync<SytenexClientException>(() => invitee.ConfirmInvitation("66660002", firstToken));
        await invitee.ConfirmInvitation("66660002", secondToken);
        // Confirming the same token a second time by the same invitee does not fail, and it
        // returns the invitation's roles again.
        var again = await invitee.ConfirmInvitation("66660002", secondToken);
        // An invitation that has been used cannot be deleted.
        var deleteUsed = await Assert.ThrowsAsync<SytenexClientException>(() => invitations.RemoveInvitation(invitationId));

        Assert.Equal(HttpStatusCode.Forbidden, otherCvr.StatusCode);
        Assert.Contains("CVR-nummer 66660002", otherCvr.Message);
        Assert.NotEqual(firstToken, secondToken);
        Assert.Equal(HttpStatusCode.NotFound, oldLink.StatusCode);
        Assert.Equal(["Lokal taksator - Terror"], again.Roles.Select(x => x.DisplayName));
        Assert.Equal("Invitationen er taget imod og kan ikke slettes.", deleteUsed.Message);
    }

    [Fact]
    public async Task An_unused_invitation_is_deleted_and_its_link_stops_working()
    {
        var companyId = await AddInsuranceCompany("Slet Prøve", "77770001");
        var invitations = new InvitationService(await _server.SignInAdministrator());
        await Invite("slettet@example.dk", "77770002", companyId, CaseWorkerFlood);
        var token = TokenFromOutbox("slettet@example.dk", "77770002");

        // Deleting an unused invitation removes it from the list. Its token then gets 404 when
        // confirmed.
        await invitations.RemoveInvitation((await invitations.GetAsync("api/Invitations?searchTerm=slettet@example.dk")).Entities.Single().InvitationId);

        Assert.Empty((await invitations.GetAsync("api/Invitations?searchTerm=slettet@example.dk")).Entities);
        var invitee = new InvitationService(await _server.SignInProfessional("77770002", "Sofie Slettet"));
        Assert.Equal(HttpStatusCode.NotFound, (await Assert.ThrowsAsync<SytenexClientException>(() => invitee.ConfirmInvitation("77770002", token))).StatusCode);
    }

    [Fact]
    public async Task A_company_with_company_scoped_roles_is_invited_to_those_roles_only()
    {
        // Registers one company-scoped role on the seeded company. From then on, invitations to
        // that company may carry only its scoped roles.
        using (var scope = _server.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<FenrerixDbContext>();
            var finanstilsynet = db.Companies.Finanstilsynet();
            db.CompanyScopedRoles.Add(new CompanyScopedRole { CompanyId = finanstilsynet.CompanyId, RoleName = RoleNames.Supervisor(LossEventType.Drought) });
            await db.SaveChangesAsync();
        }
        var administrator = await _server.SignInAdministrator();
        // Looks up the seeded company's id by its name, through the list the administrator may
        // grant to.
        var finanstilsynetId = (await new CompanyService(administrator).GetAllGrantableAsInfo()).Single(x => x.Name == "Finanstilsynet").CompanyId;
        var invitations = new InvitationService(administrator);

        Assert.Contains(await new RoleService(administrator).GetCompanyScopedRoles(),
            x => x.CompanyId == finanstilsynetId && x.RoleName == RoleNames.Supervisor(LossEventType.Drought));
        await invitations.CreateInvitation(new InvitationModel
        {
            Email = "tilsyn@example.dk", Cvr = "10598184", CompanyId = finanstilsynetId,
            Roles = [await Role(administrator, RoleNames.Supervisor(LossEventType.Drought))]
        });
        // The caseworker role is not scoped to this company, so the invitation is refused with a
        // message that names both the role and the company.
        var caseWorker = await Role(administrator, CaseWorkerFlood);
        var refused = await Assert.ThrowsAsync<SytenexClientException>(() => invitations.CreateInvitation(new InvitationModel
        {
            Email = "tilsyn@example.dk", Cvr = "10598184", CompanyId = finanstilsynetId, Roles = [caseWorker]
        }));

        Assert.Equal("Rollen Sagsbehandler - Oversvømmelse kan ikke gives i en invitation til Finanstilsynet.", refused.Message);
        // The invitation mail lists each granted role by display name, each on a line that starts
        // with a dash.
        Assert.Contains("- Tilsyn - Tørke", File.ReadAllText(OutboxFile("tilsyn@example.dk")));
    }

    [Fact]
    public async Task An_invalid_invitation_is_refused_with_the_validation_messages()
    {
        var companyId = await AddInsuranceCompany("Validering Prøve", "88880001");
        var invitations = new InvitationService(await _server.SignInAdministrator());

        // Several validation failures are reported together: an e-mail that is not valid, a CVR
        // that is not 8 digits, and an empty role list. The assertions check that the messages
        // share one 400 response.
        var refused = await Assert.ThrowsAsync<SytenexClientException>(() => invitations.CreateInvitation(
            new InvitationModel { Email = "ikke en e-mail", Cvr = "123", CompanyId = companyId, Roles = [] }));

        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
        Assert.Contains("CVR-nummer skal være 8 cifre uden tegn.", refused.Message);
        Assert.Contains("Mindst én rolle skal vælges.", refused.Message);
    }

    [Fact]
    public async Task The_system_administrator_cannot_remove_their_own_system_administrator_role()
    {
        var users = new UserService(await _server.SignInAdministrator());
        // Item1 holds the users. The administrator is picked out by UserKey, since a search by
        // name alone could also match other users.
        var administrator = (await users.GetUsersAsync($"api/Users?searchTerm={FenrerixServer.AdministratorName}")).Item1
            .Single(x => x.UserKey == Session.ProfessionalUserKey(FenrerixServer.AdministratorCvr, FenrerixServer.AdministratorName));
        // Clearing every role would also remove the administrator's own system administrator role,
        // which the server refuses.
        administrator.UserCompanyRoles.Clear();

        var refused = await Assert.ThrowsAsync<SytenexClientException>(() => users.UpdateUserWithRolesAsync(administrator));

        Assert.Equal("Du kan ikke fjerne din egen rolle som systemadministrator.", refused.Message);
    }

    [Fact]
    public async Task Users_are_ordered_by_last_login_and_paged()
    {
        var users = new UserService(await _server.SignInAdministrator());
        // This citizen signs in last, so sorting by LastLogin in descending order puts them first.
        await _server.SignInCitizen("0101809998", "Sidst Ind");

        var (newest, pagination) = await users.GetUsersAsync("api/Users?orderBy=LastLogin&orderDesc=True");
        var (secondPage, _) = await users.GetUsersAsync("api/Users?orderBy=LastLogin&orderDesc=True&pageNumber=2");

        Assert.Equal("Sidst Ind", newest[0].Name);
        // With no paging parameters the server returns page 1 with 20 users per page.
        Assert.Equal((1, 20), (pagination.CurrentPage, pagination.PageSize));
        // The first page holds 20 users, or all of them when there are fewer in total.
        Assert.Equal(Math.Min(pagination.TotalCount, pagination.PageSize), newest.Count);
        // The second page shares no user with the first, which shows that the ordering and the
        // paging agree.
        Assert.DoesNotContain(secondPage, x => newest.Any(n => n.UserId == x.UserId));
    }

    /// <summary>
    /// Reads the roles and other sign-in state that the server reports for the signed-in client.
    /// </summary>
    private static async Task<LoginState> LoginState(HttpClient client)
        => (await client.GetFromJsonAsync<LoginState>("Authentication/LoginState"))!;

    /// <summary>
    /// Creates an invitation as the system administrator, with the one named role taken from the
    /// role list.
    /// </summary>
    private async Task Invite(string email, string cvr, Guid companyId, string roleName)
    {
        var administrator = await _server.SignInAdministrator();
        await new InvitationService(administrator).CreateInvitation(
            new InvitationModel { Email = email, Cvr = cvr, CompanyId = companyId, Roles = [await Role(administrator, roleName)] });
    }

    /// <summary>The role as the client has it from the role list.</summary>
    private static async Task<RoleModel> Role(HttpClient client, string roleName)
        => (await new RoleService(client).GetRolesAsync()).Single(x => x.RoleName == roleName);

    /// <summary>
    /// Adds an active insurance company through the repository and saves it through the DbContext
    /// taken from the same scope.
    /// </summary>
    private async Task<Guid> AddInsuranceCompany(string name, string cvr)
    {
        using var scope = _server.Services.CreateScope();
        var company = scope.ServiceProvider.GetRequiredService<IInsuranceCompanyRepository>()
            .Add(name, cvr, true, "Klausdalsbrovej 601", "Ballerup", "2750", "70112233", "post@example.dk", null);
        await scope.ServiceProvider.GetRequiredService<FenrerixDbContext>().SaveChangesAsync();
        return company.CompanyId;
    }

    /// <summary>
    /// Adds a role grant straight into the database. The user must already exist, because UserId
    /// looks the user up by the key made from the CVR and the name.
    /// </summary>
    private async Task Grant(string cvr, string name, Guid companyId, string roleName)
    {
        using var scope = _server.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<FenrerixDbContext>();
        db.UserCompanyRoles.Add(new UserCompanyRole { UserId = await UserId(cvr, name), CompanyId = companyId, RoleName = roleName });
        await db.SaveChangesAsync();
    }

    /// <summary>
    /// SingleAsync throws if no user, or more than one user, has the key, so the caller must have
    /// signed in once beforehand.
    /// </summary>
    private async Task<Guid> UserId(string cvr, string name)
    {
        using var scope = _server.Services.CreateScope();
        var key = Session.ProfessionalUserKey(cvr, name);
        return await scope.ServiceProvider.GetRequiredService<FenrerixDbContext>().Users.Where(x => x.UserKey == key).Select(x => x.UserId).SingleAsync();
    }

    /// <summary>The newest mail to the address in the outbox.</summary>
    private string OutboxFile(string to)
    {
        // The test server's mail sender is the outbox sender, which writes each mail as a .txt
        // file into its folder.
        var folder = ((OutboxEmailSender)_server.Services.GetRequiredService<IEmailSender>()).Folder;
        // Every test shares the folder, so files are matched on their first line. The newest write
        // time wins, and the file name breaks ties. First throws if no mail was sent to the
        // address.
        return Directory.GetFiles(folder, "*.txt")
            .Where(x => File.ReadLines(x).First() == $"To: {to}")
            .OrderByDescending(File.GetLastWriteTimeUtc).ThenByDescending(x => x)
            .First();
    }

    /// <summary>The token of the accept link in the newest invitation mail to the address.</summary>
    private string TokenFromOutbox(string to, string cvr)
    {
        // Matches the accept link for the given CVR and takes the token as everything up to the
        // next whitespace.
        var link = Regex.Match(File.ReadAllText(OutboxFile(to)), $@"http://localhost/invitationer\?cvr={cvr}&token=(\S+)");
        Assert.True(link.Success);
        // The token is URL-escaped in the link and is unescaped here to the value the confirmation
        // call expects.
        return Uri.UnescapeDataString(link.Groups[1].Value);
    }
}
