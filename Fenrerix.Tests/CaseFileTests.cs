/*
 * Files and opens case files through the client's CaseFileService against the shared server,
 * checking the role each caller gets and who is refused. CompanyAndLossEvent seeds a company and a
 * flood event under the given CVR, and Claim builds a complete wizard claim for them.
 * SignInCaseworker grants the flood caseworker role between two sign-ins, so the client it returns
 * carries that role. Each test uses its own CVR and CPR because the server and its data are shared
 * across the class.
 */
using System.Net;
using System.Net.Http.Json;
using Fenrerix.Client.Services;
using Fenrerix.Domain;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;
using Fenrerix.Server.Authentication;
using Fenrerix.Server.Data;
using Fenrerix.Shared;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Fenrerix.Tests;

public class CaseFileTests : IClassFixture<FenrerixServer>
{
    private readonly FenrerixServer _server;

    public CaseFileTests(FenrerixServer server) => _server = server;

    [Fact]
    public async Task A_citizen_files_a_claim_and_opens_the_case_file_as_the_injured_party()
    {
        var (company, lossEvent) = await CompanyAndLossEvent("21000001");
        var citizen = new CaseFileService(await _server.SignInCitizen("0303801234", "Hanne Holm"));

        var caseFileNumber = await citizen.CreateWizardCaseFileAsync(Claim(company, lossEvent, "0303801234"));
        var caseFile = await citizen.GetCaseFileByCaseNumber(caseFileNumber!);

        // Wizard-filed numbers take the form the case file number parser accepts: N, a two-digit
        // year and a five-digit sequence.
        Assert.Matches(@"^N-\d\d-\d{5}$", caseFileNumber);
        Assert.Equal(CaseFileRole.InjuredParty, caseFile!.CaseFileRole);
        Assert.Equal("Kælder", Assert.Single(caseFile.DamagedObjectCaseCards).Title);
        // The loss event card header holds a label and the event title separated by a colon and a
        // space; the part after it is the title seeded here.
        Assert.Equal("Skybrud", caseFile.LossEventCaseCard!.CaseCardHeader.Split(": ")[1]);
        // The injured party may not change the lead insurance card, while the caseworker below
        // may.
        Assert.False(caseFile.LeadInsuranceCaseCard!.UserIsAllowedToModify);
    }

    [Fact]
    public async Task A_claim_is_filed_when_the_municipality_of_the_damage_location_is_not_available()
    {
        var (company, lossEvent) = await CompanyAndLossEvent("21000004");
        var claim = Claim(company, lossEvent, "0606801234");
        // The unavailable marker with no municipality code must still let the claim through.
        claim.DamageLocationCaseCard!.MunicipalityName = DamageLocationCaseCardModel.MUNICIPALITY_UNAVAILABLE_VALUE;
        claim.DamageLocationCaseCard.MunicipalityCode = null;

        var caseFileNumber = await new CaseFileService(await _server.SignInCitizen("0606801234", "Per Prip")).CreateWizardCaseFileAsync(claim);

        Assert.Matches(@"^N-\d\d-\d{5}$", caseFileNumber);
    }

    [Fact]
    public async Task Only_the_case_file_s_participants_open_it_each_in_their_role()
    {
        var (company, lossEvent) = await CompanyAndLossEvent("21000002");
        var caseFileNumber = await new CaseFileService(await _server.SignInCitizen("0404801234", "Ib Isaksen"))
            .CreateWizardCaseFileAsync(Claim(company, lossEvent, "0404801234"));
        var caseworker = await SignInCaseworker(company, "21000002", "Kim Kofoed");
        var stranger = await _server.SignInCitizen("0505801234", "Jens Jensen");

        var asCaseworker = await new CaseFileService(caseworker).GetCaseFileByCaseNumber(caseFileNumber!);

        Assert.Equal(CaseFileRole.Caseworker, asCaseworker!.CaseFileRole);
        Assert.True(asCaseworker.LeadInsuranceCaseCard!.UserIsAllowedToModify);
        // An existing case the caller has no part in gives 403, while an unknown number gives 404.
        Assert.Equal(HttpStatusCode.Forbidden, (await stranger.GetAsync($"api/CaseFiles/ByCaseNumber/{caseFileNumber}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await stranger.GetAsync("api/CaseFiles/ByCaseNumber/N-99-99999")).StatusCode);
    }

    [Fact]
    public async Task A_caseworker_of_the_company_and_event_type_opens_a_case_file_for_a_claimant_and_others_may_not()
    {
        var (company, lossEvent) = await CompanyAndLossEvent("21000003");
        var initial = new CaseFileInitialModel
        {
            LossEventCaseCard = new LossEventCaseCardModel { IsDeclared = true, LossEventId = lossEvent },
            LeadInsuranceCaseCard = new LeadInsuranceCaseCardModel
                { InsuranceCompanyId = company, InsurancePolicyNumber = "POL-2", ClaimsFiledDate = DateTimeOffset.Now }
        };

        // A caseworker opens a case with only the loss event and lead insurance cards, and becomes
        // its caseworker.
        var caseFile = await new CaseFileService(await SignInCaseworker(company, "21000003", "Lis Lund")).CreateCaseFile(initial);

        Assert.Equal(CaseFileRole.Caseworker, caseFile!.CaseFileRole);
        var professional = new CaseFileService(await _server.SignInProfessional("21000003", "Mads Mogensen"));
        // A professional of the same CVR without the role is refused; the client turns the 403
        // into a SytenexClientException that carries the status code.
        var refused = await Assert.ThrowsAsync<SytenexClientException>(() => professional.CreateCaseFile(initial));
        Assert.Equal(HttpStatusCode.Forbidden, refused.StatusCode);
    }

    private static CaseFileWizardModel Claim(Guid company, Guid lossEvent, string cpr) => new()
    {
        LossEventCaseCard = new LossEventCaseCardModel { IsDeclared = true, LossEventId = lossEvent },
        LeadInsuranceCaseCard = new LeadInsuranceCaseCardModel
            { InsuranceCompanyId = company, InsurancePolicyNumber = "POL-1", ClaimsFiledDate = DateTimeOffset.Now },
        InjuredPartyCaseCard = new InjuredPartyCaseCardModel
        {
            Name = "Skadelidt", Cpr = cpr, PhoneNumber = "12345678", Email = "a@b.dk",
            Address = "Taastrup Hovedgade 86", PostalCode = "2630", City = "Taastrup", Country = "Danmark"
        },
        DamageLocationCaseCard = new DamageLocationCaseCardModel
        {
            Address = "Taastrup Hovedgade 86", PostalCode = "2630", City = "Taastrup", Country = "Danmark",
            MunicipalityCode = "0169", MunicipalityName = "Høje-Taastrup"
        },
        DamagedObjectCaseCards = [new DamagedObjectCaseCardModel { CaseCardId = Guid.NewGuid(), Title = "Kælder", DamageType = DamageType.Building }]
    };

    /// <summary>
    /// The company and the flood event are saved together on one scope's context.
    /// </summary>
    private async Task<(Guid Company, Guid LossEvent)> CompanyAndLossEvent(string cvr)
    {
        using var scope = _server.Services.CreateScope();
        var company = scope.ServiceProvider.GetRequiredService<IInsuranceCompanyRepository>()
            .Add($"Selskab {cvr}", cvr, true, "Vej 1", "By", "2630", "12345678", "post@selskab.dk", null);
        var lossEvent = scope.ServiceProvider.GetRequiredService<ILossEventRepository>()
            .Add("Skybrud", LossEventType.Flood, DateTime.Today, DateTimeOffset.Now.AddDays(30), "2630");
        await scope.ServiceProvider.GetRequiredService<FenrerixDbContext>().SaveChangesAsync();
        return (company.CompanyId, lossEvent.LossEventId);
    }

    private async Task<HttpClient> SignInCaseworker(Guid company, string cvr, string name)
    {
        // The first sign-in creates the user so it can be found by its professional key; the
        // second sign-in picks up the granted role.
        await _server.SignInProfessional(cvr, name);
        using (var scope = _server.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<FenrerixDbContext>();
            // SingleAsync throws unless exactly one user has the key.
            var user = await db.Users.SingleAsync(x => x.UserKey == Session.ProfessionalUserKey(cvr, name));
            db.UserCompanyRoles.Add(new UserCompanyRole
                { UserId = user.UserId, CompanyId = company, RoleName = RoleNames.CaseWorker(LossEventType.Flood) });
            await db.SaveChangesAsync();
        }
        return await _server.SignInProfessional(cvr, name);
    }
}
