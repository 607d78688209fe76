/*
 * Hosts the real server in memory with its own database file and mail outbox folder, and hands out
 * HttpClients signed in through the form posted to Authentication/SignedIn. FileCase builds a
 * complete case: it stores an insurance company and a declared drought loss event directly in the
 * database, files the claim through the wizard endpoint as a citizen, and then gives a new
 * professional user a caseworker role at that company. Every generated name, CVR and CPR number
 * comes from one counter, so the cases of one fixture never clash. Mails reads the outbox folder,
 * and Dispose removes the database file.
 */
using Fenrerix.Client.Services;
using Fenrerix.Domain.Core;
using Fenrerix.Domain;
using Fenrerix.Mail;
using Fenrerix.Models.CaseCards;
using Fenrerix.Models;
using Fenrerix.Server.Data;
using Fenrerix.Shared;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using System.Net.Http.Json;
using System.Net;
namespace Fenrerix.Tests;

/// <summary>
/// The real server on a database of its own, and clients signed in through its sign-in stand-in.
/// </summary>
public class FenrerixServer : WebApplicationFactory<Program>
{
    public const string AdministratorCvr = "30741633";
    public const string AdministratorName = "Systemadministrator";

    /// <summary>
    /// A GUID in the file name gives each fixture instance a database of its own.
    /// </summary>
    private readonly string _database = Path.Combine(Path.GetTempPath(), $"fenrerix-test-{Guid.NewGuid():N}.db");

    /// <summary>
    /// Pooling=false leaves no pooled connection holding the database file open, so Dispose can
    /// delete it.
    /// </summary>
    protected override void ConfigureWebHost(IWebHostBuilder builder)
        => builder.UseSetting("ConnectionStrings:Fenrerix", $"Data Source={_database};Pooling=false")
            .UseSetting("Mail:OutboxFolder", Path.Combine(Path.GetTempPath(), $"fenrerix-test-outbox-{Guid.NewGuid():N}"));

    public HttpClient Anonymous() => CreateClient();

    public Task<HttpClient> SignInCitizen(string cpr, string name) => SignIn(new() { ["cpr"] = cpr, ["name"] = name });

    public Task<HttpClient> SignInProfessional(string cvr, string name) => SignIn(new() { ["cvr"] = cvr, ["name"] = name });

    public Task<HttpClient> SignInAdministrator() => SignInProfessional(AdministratorCvr, AdministratorName);

    /// <summary>
    /// The client from CreateClient keeps cookies, so the session set by the sign-in post travels
    /// with its later requests. EnsureSuccessStatusCode throws when the sign-in is rejected.
    /// </summary>
    private async Task<HttpClient> SignIn(Dictionary<string, string> form)
    {
        var client = CreateClient();
        (await client.PostAsync("Authentication/SignedIn", new FormUrlEncodedContent(form))).EnsureSuccessStatusCode();
        return client;
    }

    /// <summary>
    /// Shared by FileCase and NextCpr, and always advanced with Interlocked so that cases filed at
    /// the same time get distinct numbers.
    /// </summary>
    private int _next;

    /// <summary>A case file the claim wizard made, with the citizen who filed it and a caseworker of its company.</summary>
    public record FiledCase(Guid Id, string Number, HttpClient Citizen, HttpClient Caseworker, Guid DamagedObjectId, Guid CompanyId, Guid InjuredPartyId,
        string Cpr);

    /// <summary>A case filed by a citizen (the one of <paramref name="sameCitizen"/> if given) for a declared drought, and a caseworker of its lead insurance company.</summary>
    public async Task<FiledCase> FileCase(FiledCase? sameCitizen = null)
    {
        // Example on a new fixture: n is 1, so the company CVR is 50000001, NextCpr gives
        // 0400000002, and the professional CVR becomes 60000003. The different prefixes keep the
        // three kinds of number apart.
        var n = Interlocked.Increment(ref _next);
        Guid companyId, lossEventId;
        using (var scope = Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<FenrerixDbContext>();
            var company = new InsuranceCompany { Name = $"Historik Forsikring {n}", CvrNumber = $"5{n:D7}", IsActive = true };
            db.InsuranceCompanies.Add(company);
            // The loss event runs from ten days ago to sixty days ahead, and its postal code
            // matches the damage location filed below.
            var lossEvent = scope.ServiceProvider.GetRequiredService<ILossEventRepository>()
                .Add($"Tørke {n}", LossEventType.Drought, DateTime.Today.AddDays(-10), DateTimeOffset.Now.AddDays(60), "2630");
            await db.SaveChangesAsync();
            (companyId, lossEventId) = (company.CompanyId, lossEvent.LossEventId);
        }

        // Reusing the citizen's CPR and client puts the new case under the same citizen.
        var cpr = sameCitizen?.Cpr ?? NextCpr();
        var citizen = sameCitizen?.Citizen ?? await SignInCitizen(cpr, "Karen Skadelidt");
        var response = await citizen.PostAsJsonAsync("api/CaseFiles/CreateCase", new CaseFileWizardModel
        {
            LossEventCaseCard = new() { IsDeclared = true, LossEventId = lossEventId },
            LeadInsuranceCaseCard = new() { InsuranceCompanyId = companyId, InsurancePolicyNumber = "P-1", ClaimsFiledDate = DateTimeOffset.Now },
            InjuredPartyCaseCard = new()
            {
                Name = "Karen Skadelidt", Address = "Vejen 1", PostalCode = "2630", City = "Taastrup", Country = "Danmark",
                PhoneNumber = "12345678", Email = "karen@example.dk", Cpr = cpr
            },
            DamageLocationCaseCard = new()
            {
                Address = "Vejen 1", PostalCode = "2630", City = "Taastrup", Country = "Danmark", MunicipalityCode = "0169", MunicipalityName = "Høje-Taastrup"
            },
            DamagedObjectCaseCards = [new() { Title = "Kælder", DamageType = DamageType.Building, ExpectedDamageAssessment = 100000 }]
        });
        // The response body is the assertion message, so a rejected wizard post shows the server's
        // reply. On success the body is the new case number.
        Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
        var number = await response.Content.ReadAsStringAsync();

        var cvr = $"6{Interlocked.Increment(ref _next):D7}";
        var professional = await SignInProfessional(cvr, "Ida Sagsbehandler");
        var userId = Guid.Parse((await professional.GetFromJsonAsync<LoginState>("Authentication/LoginState"))!.UserIdentifier);
        using (var scope = Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<FenrerixDbContext>();
            db.UserCompanyRoles.Add(new UserCompanyRole { UserId = userId, CompanyId = companyId, RoleName = Role.CaseWorker(LossEventType.Drought).RoleName });
            await db.SaveChangesAsync();
        }
        var caseworker = await SignInProfessional(cvr, "Ida Sagsbehandler");
        // Fetching the case as the caseworker also checks that the new role gives access to it.
        // The wizard filed exactly one damaged object.
        var caseFile = (await new CaseFileService(caseworker).GetCaseFileByCaseNumber(number))!;
        return new FiledCase(caseFile.CaseFileId, number, citizen, caseworker, Assert.Single(caseFile.DamagedObjectCaseCards).CaseCardId,
            companyId, caseFile.InjuredPartyCaseCard!.CaseCardId, cpr);
    }

    /// <summary>The mails to the address in the outbox.</summary>
    public string[] Mails(string to)
    {
        // The cast assumes the server's configured IEmailSender is the outbox sender; any other
        // sender would throw InvalidCastException.
        var folder = ((OutboxEmailSender)Services.GetRequiredService<IEmailSender>()).Folder;
        // When no mail has been written the folder does not exist yet, so the result is empty. A
        // file matches only if it starts with a "To:" line for exactly this address.
        return Directory.Exists(folder)
            ? Directory.GetFiles(folder, "*.txt").Select(File.ReadAllText).Where(x => x.StartsWith($"To: {to}\n")).ToArray()
            : [];
    }

    public string NextCpr() => $"04{Interlocked.Increment(ref _next):D8}";

    protected override void Dispose(bool disposing)
    {
        // The server is disposed first, so its connections are closed before the file is deleted.
        base.Dispose(disposing);
        File.Delete(_database);
    }
}
