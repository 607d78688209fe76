/*
 * Runs the case-file list end to end. Each test seeds companies, loss events and caseworker roles
 * directly through the server's repositories and DbContext, and files claims through the client's
 * wizard call as signed-in citizens. It then queries the list as a caseworker through
 * CaseFileService or LiveSearchService. Search fixes the long positional argument order of the
 * list call and always asks for page 1, and Numbers reduces its result to the case file numbers in
 * list order. All tests share one server, so each test also uses its own CPR numbers to keep its
 * cases apart from the others'.
 */
using System.Net;
using System.Text;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared;
using Fenrerix.Domain;
using Fenrerix.Domain.CaseCards;
using Fenrerix.Domain.Core;
using Fenrerix.Models.CaseCards;
using Fenrerix.Server.Authentication;
using Fenrerix.Server.Data;
using Fenrerix.Shared;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Fenrerix.Tests;

/// <summary>
/// The case-file list: browsing, the live search, filters and the export, through the
/// client's own services against the real server. Every test makes its own insurance company, so a caseworker of it sees
/// only that test's case files.
/// </summary>
public class CaseFileListTests : IClassFixture<FenrerixServer>
{
    /// <summary>
    /// One server for the whole class through IClassFixture, so cases filed by other tests in the
    /// class can be present; the assertions rely on per-test companies and claimants for that
    /// reason.
    /// </summary>
    private readonly FenrerixServer _server;

    public CaseFileListTests(FenrerixServer server) => _server = server;

    [Fact]
    public async Task A_citizen_sees_only_their_own_case()
    {
        var company = await AddCompany("Borgerforsikring", "51000001");
        var flood = await AddLossEvent("Skybrud Borgerby", LossEventType.Flood);
        var karen = await _server.SignInCitizen("0101701111", "Karen Borg");
        var own = await FileClaim(karen, "0101701111", "Karen Borg", company, Declared(flood), "Borgervej 1");
        // A second citizen files in the same company and the same event, so only the claimant
        // separates the two cases.
        await FileClaim(await _server.SignInCitizen("0101702222", "Ole Borg"), "0101702222", "Ole Borg", company, Declared(flood), "Borgervej 2");

        // The service wraps the citizen's own HttpClient, so the list is narrowed by that
        // signed-in identity.
        var service = new CaseFileService(karen);
        var (items, pagination) = (await Search(service))!;

        // HasAccessToAnyCaseFile answers true once the citizen has filed a claim.
        Assert.True(await service.HasAccessToAnyCaseFile());
        var item = Assert.Single(items);
        Assert.Equal(own, item.CaseFileNumber);
        // The list title comes from the damage location given to FileClaim, plus its postal code
        // and city, and not from the injured party's home address that FileClaim fixes.
        Assert.Equal("Borgervej 1, 2630 Taastrup", item.ListItemTitle);
        Assert.Equal("Skybrud Borgerby", item.LossEvent!.LossEventTitle);
        Assert.Equal(1, pagination!.TotalCount);
        // A citizen who has filed nothing has no access to any case file, even though cases of the
        // same company exist.
        Assert.False(await new CaseFileService(await _server.SignInCitizen("0101703333", "Ny Borger")).HasAccessToAnyCaseFile());
    }

    [Fact]
    public async Task A_caseworker_sees_the_company_cases_of_their_event_type_only()
    {
        var company = await AddCompany("Sagsforsikring", "52000001");
        var other = await AddCompany("Andenforsikring", "52000002");
        var flood = await AddLossEvent("Skybrud Sagsby", LossEventType.Flood);
        var storm = await AddLossEvent("Stormflod Sagsby", LossEventType.StormSurge);
        var citizen = await _server.SignInCitizen("0202701111", "Anna Sag");
        var mine = await FileClaim(citizen, "0202701111", "Anna Sag", company, Declared(flood), "Sagsvej 1");
        await FileClaim(citizen, "0202701111", "Anna Sag", company, Declared(storm), "Sagsvej 2");
        await FileClaim(citizen, "0202701111", "Anna Sag", other, Declared(flood), "Sagsvej 3");

        // The granted role covers floods in the first company only, so of the three claims it
        // should match only the flood claim filed there.
        var caseworker = new CaseFileService(await Caseworker("52000001", "Sara Sagsbehandler", company.Id, LossEventType.Flood));
        var (items, _) = (await Search(caseworker))!;

        Assert.Equal([mine], items.Select(x => x.CaseFileNumber));
        // The citizen sees all three of their own claims whatever the company or event type, so
        // the caseworker's narrowing comes from the role and not from the data.
        Assert.Equal(3, (await Search(new CaseFileService(citizen)))!.Items.Count);
    }

    [Fact]
    public async Task A_caseworker_searches_by_injured_party_address_and_policy_number()
    {
        var (caseworker, company, flood) = await CaseworkerWithCompany("53000001", "Søren Søg", LossEventType.Flood);
        var citizen = await _server.SignInCitizen("0303701111", "Bente Bølge");
        var bente = await FileClaim(citizen, "0303701111", "Bente Bølge", company, Declared(flood), "Havnegade 7", policy: "POL-777");
        var other = await FileClaim(await _server.SignInCitizen("0303702222", "Carl Clausen"), "0303702222", "Carl Clausen", company,
            Declared(flood), "Skovvej 9", policy: "POL-888");

        // The terms match the injured party name regardless of case (a lower-case term against a
        // capitalised name), the damage location address, the policy number, the CPR number
        // written with a dash after its sixth digit, and the case file number itself.
        Assert.Equal([bente], await Numbers(caseworker, term: ["bølge"]));
        Assert.Equal([bente], await Numbers(caseworker, term: ["havnegade 7"]));
        Assert.Equal([other], await Numbers(caseworker, term: ["POL-888"]));
        Assert.Equal([other], await Numbers(caseworker, term: ["030370-2222"]));
        Assert.Equal([bente], await Numbers(caseworker, term: [bente]));
        // Several terms must all match the same case; here each term matches a different case, so
        // the result is empty.
        Assert.Empty(await Numbers(caseworker, term: ["bølge", "skovvej"]));
    }

    [Fact]
    public async Task A_caseworker_filters_by_loss_event_and_damage_type_and_the_counts_follow()
    {
        var (caseworker, company, flood) = await CaseworkerWithCompany("54000001", "Frida Filter", LossEventType.Flood);
        var otherFlood = await AddLossEvent("Skybrud Filterby 2", LossEventType.Flood);
        var citizen = await _server.SignInCitizen("0404701111", "Dorte Filter");
        var first = await FileClaim(citizen, "0404701111", "Dorte Filter", company, Declared(flood), "Filtervej 1", DamageType.Building);
        var second = await FileClaim(citizen, "0404701111", "Dorte Filter", company, Declared(otherFlood), "Filtervej 2", DamageType.FacilityBuilding);

        // The lossEvents filter takes a loss event id as a string and picks only that event's
        // case.
        Assert.Equal([first], await Numbers(caseworker, lossEvents: [flood.ToString()]));
        Assert.Equal([second], await Numbers(caseworker, damageTypes: [nameof(DamageType.FacilityBuilding)]));
        // The type filter spans both flood events, while a type with no events gives nothing.
        Assert.Equal(2, (await Numbers(caseworker, lossEventTypes: [nameof(LossEventType.Flood)])).Count);
        Assert.Empty(await Numbers(caseworker, lossEventTypes: [nameof(LossEventType.Drought)]));
        // Counts are asked for with only the damage type list set to Building (the fourth list, in
        // the order Search uses). The FacilityBuilding case of the second event therefore drops
        // out: the first event and the flood type each count 1, and the second event has no key at
        // all rather than a zero.
        var counts = await caseworker.GetFilterCounts([], [], [], [nameof(DamageType.Building)], [], [], null, [], [], [], [], []);
        Assert.Equal(1, counts![flood.ToString()]);
        Assert.Equal(1, counts[nameof(LossEventType.Flood)]);
        Assert.False(counts.ContainsKey(otherFlood.ToString()));
    }

    [Fact]
    public async Task A_caseworker_orders_by_claimant_and_by_claims_filing_date()
    {
        var (caseworker, company, flood) = await CaseworkerWithCompany("55000001", "Ole Orden", LossEventType.Flood);
        var citizen = await _server.SignInCitizen("0505701111", "Borger Orden");
        var aase = await FileClaim(citizen, "0505701111", "Åse Ås", company, Declared(flood), "Ordensvej 1", filed: new DateTime(2025, 3, 1));
        var bo = await FileClaim(citizen, "0505701111", "Bo Bæk", company, Declared(flood), "Ordensvej 2", filed: new DateTime(2025, 1, 1));
        var zeynep = await FileClaim(citizen, "0505701111", "Zeynep Zink", company, Declared(flood), "Ordensvej 3", filed: new DateTime(2025, 2, 1));

        // All three cases share one citizen but carry different injured party names; sorted by
        // claimant ascending, the name starting with Å comes after the one starting with Z.
        Assert.Equal([bo, zeynep, aase], await Numbers(caseworker, orderBy: nameof(CaseFileOrderByEnum.Claimant), orderDesc: false));
        // The claims-received order follows the filed date passed to FileClaim. The first case
        // carries the latest date, the third the middle one and the second the earliest, so
        // descending gives first, third, second.
        Assert.Equal([aase, zeynep, bo], await Numbers(caseworker, orderBy: nameof(CaseFileOrderByEnum.ClaimsReceivedDate), orderDesc: true));
        // The created-date order ignores the filed date and follows the order in which FileClaim
        // ran, so newest first is third, second, first.
        Assert.Equal([zeynep, bo, aase], await Numbers(caseworker, orderBy: nameof(CaseFileOrderByEnum.CreatedDate), orderDesc: true));
    }

    [Fact]
    public async Task An_empty_filter_value_is_no_filter_and_an_unknown_one_is_refused_in_Danish()
    {
        var (caseworker, company, flood) = await CaseworkerWithCompany("56000001", "Tom Tom", LossEventType.Flood);
        var number = await FileClaim(await _server.SignInCitizen("0606701111", "Tine Tom"), "0606701111", "Tine Tom", company, Declared(flood), "Tomvej 1");
        var http = await _server.SignInProfessional("56000001", "Tom Tom");

        // Every parameter is sent empty, and each empty value must count as no filter, so the case
        // still appears.
        var all = await http.GetStringAsync("api/CaseFiles/?searchTerms=&lossEventTypes=&lossEvents=&damageTypes=&insuranceCompanies=&flows="
                                            + "&myCases=&caseworkers=&localAssessors=&statusMessages=&caseStatuses=&pageNumber=1&orderBy=");
        // Comma-separated values in one parameter are checked one by one; a known value and an
        // unknown value together refuse the whole request.
        var unknown = await http.GetAsync("api/CaseFiles/?lossEventTypes=Flood,Hagl");

        Assert.Contains(number, all);
        // A freshly filed case counts as Active and not as Closed.
        Assert.Equal([number], await Numbers(caseworker, caseStatuses: [nameof(CaseStatusFilter.Active)]));
        Assert.Empty(await Numbers(caseworker, caseStatuses: [nameof(CaseStatusFilter.Closed)]));
        Assert.Equal(HttpStatusCode.BadRequest, unknown.StatusCode);
        // The refusal body is plain text that names the unknown value in quotes.
        Assert.Equal("Ukendt hændelsestype: \"Hagl\".", await unknown.Content.ReadAsStringAsync());
        // An anonymous client gets 401 from the list endpoint.
        Assert.Equal(HttpStatusCode.Unauthorized, (await _server.Anonymous().GetAsync("api/CaseFiles/")).StatusCode);
    }

    [Fact]
    public async Task The_undeclared_pseudo_id_finds_and_counts_the_undeclared_cases_of_its_type()
    {
        var (caseworker, company, flood) = await CaseworkerWithCompany("57000001", "Uffe Uerklæret", LossEventType.Flood);
        var citizen = await _server.SignInCitizen("0707701111", "Ulla Uerklæret");
        var declared = await FileClaim(citizen, "0707701111", "Ulla Uerklæret", company, Declared(flood), "Uvej 1");
        // The undeclared claim carries only a type, a date and a description; no loss event row
        // backs it.
        var undeclared = await FileClaim(citizen, "0707701111", "Ulla Uerklæret", company, Undeclared(LossEventType.Flood), "Uvej 2");
        // The helper gives the id under which the list handles undeclared flood cases. It is used
        // below both as a lossEvents value and as a count key.
        var pseudoId = UndeclaredLossEventGuidHelper.GetUndeclaredGuid(LossEventType.Flood).ToString();

        // Search is called directly so the loss event title of the hit can be read.
        var found = (await Search(caseworker, lossEvents: [pseudoId]))!.Items;
        var counts = await caseworker.GetFilterCounts([], [], [], [], [], [], null, [], [], [], [], []);

        Assert.Equal([undeclared], found.Select(x => x.CaseFileNumber));
        // For an undeclared case the list shows the description given in Undeclared as the loss
        // event title.
        Assert.Equal("Vand i kælderen", found.Single().LossEvent!.LossEventTitle);
        // Filtering by the real flood event's id leaves the undeclared case out.
        Assert.Equal([declared], await Numbers(caseworker, lossEvents: [flood.ToString()]));
        Assert.Equal(1, counts![pseudoId]);
        // The type count covers declared and undeclared flood cases alike: 1 + 1 = 2.
        Assert.Equal(2, counts[nameof(LossEventType.Flood)]);
    }

    [Fact]
    public async Task My_cases_deadlines_status_messages_and_complaints_find_the_cases_that_have_them()
    {
        var (caseworker, company, flood) = await CaseworkerWithCompany("58000001", "Mette Mine", LossEventType.Flood);
        var citizen = await _server.SignInCitizen("0808701111", "Mogens Mine");
        var mine = await FileClaim(citizen, "0808701111", "Mogens Mine", company, Declared(flood), "Minevej 1");
        var notMine = await FileClaim(citizen, "0808701111", "Mogens Mine", company, Declared(flood), "Minevej 2");
        // The caseworker's user id is needed both for the case card and as a caseworkers filter
        // value.
        var me = await UserId("58000001", "Mette Mine");
        // The first case gets a caseworker card for this caseworker and a status message that the
        // caseworker role is responsible for, due three days from now.
        await AddToCaseFile(mine, (caseFile, transaction) =>
        [
            new CaseworkerCaseCard { CaseFileId = caseFile, UserId = me, AssociationDate = DateTimeOffset.Now, LastChangeTransaction = transaction },
            new StatusMessage(caseFile, "NoLocalAssessor", [], 1).ReadRole(CaseFileRole.All).ResponsibleRole(CaseFileRole.Caseworker)
                .Before(DateTimeOffset.Now.AddDays(3))
        ]);
        // The second case gets a complaint card and a status message with no responsible role set.
        await AddToCaseFile(notMine, (caseFile, transaction) =>
        [
            new ComplaintCaseCard { CaseFileId = caseFile, ComplaintStart = DateTimeOffset.Now, LastChangeTransaction = transaction },
            new StatusMessage(caseFile, "NoCaseworker", [], 1).ReadRole(CaseFileRole.All)
        ]);

        // The Sagsbehandler value finds the case where the signed-in user has a caseworker card;
        // the Taksator value finds nothing here.
        Assert.Equal([mine], await Numbers(caseworker, myCases: [nameof(MyCasesFilter.Sagsbehandler)]));
        Assert.Equal([mine], await Numbers(caseworker, caseworkers: [me.ToString()]));
        Assert.Empty(await Numbers(caseworker, myCases: [nameof(MyCasesFilter.Taksator)]));
        // The deadline filter takes a number of days: a deadline three days away falls inside 5
        // and outside 1.
        Assert.Equal([mine], await Numbers(caseworker, myCasesDeadline: 5));
        Assert.Empty(await Numbers(caseworker, myCasesDeadline: 1));
        // Status messages are filtered by the key they were created with.
        Assert.Equal([notMine], await Numbers(caseworker, statusMessages: ["NoCaseworker"]));
        // The Complaint flow is found through the complaint card; no case has anything for
        // SupervisoryApproval.
        Assert.Equal([notMine], await Numbers(caseworker, flows: [nameof(SelectFlow.Complaint)]));
        Assert.Empty(await Numbers(caseworker, flows: [nameof(SelectFlow.SupervisoryApproval)]));
    }

    [Fact]
    public async Task The_export_holds_the_found_cases_and_only_the_search_roles_get_it()
    {
        var (caseworker, company, flood) = await CaseworkerWithCompany("59000001", "Erik Eksport", LossEventType.Flood);
        var citizen = await _server.SignInCitizen("0909701111", "Else Eksport");
        var found = await FileClaim(citizen, "0909701111", "Else Eksport", company, Declared(flood), "Eksportvej 1", policy: "EKS-1");
        var notFound = await FileClaim(citizen, "0909701111", "Else Eksport", company, Declared(flood), "Andenvej 2");

        // The export takes the same filter lists as the list call; the term matches only the first
        // case's damage location.
        var csv = await caseworker.GetCaseFilesAsCsv(["Eksportvej"], [], [], [], [], [], null, [], [], [], [], []);
        // CreateSearchParameterDictionary builds the query that the service sends, so the test can
        // add includeDamageTypeStatus and call the export endpoint directly.
        var query = CaseFileService.CreateSearchParameterDictionary(["Eksportvej"], [], [], [], [], [], null, [], [], [], [], []);
        query["includeDamageTypeStatus"] = true;
        var withDamageTypes = await (await _server.SignInProfessional("59000001", "Erik Eksport"))
            .GetStringAsync(QueryHelper.BuildRequestUri("/api/casefiles/export", query!));
        var damageTypes = await caseworker.GetCaseFileDamageTypesAsCsv([], [], [], [], [], [], null, [], [], [], [], []);

        // The CSV starts with a byte order mark and uses CRLF line ends; after trimming and
        // splitting, the header and one data row remain.
        var lines = csv!.TrimStart('\uFEFF').Split("\r\n", StringSplitOptions.RemoveEmptyEntries);
        Assert.StartsWith("Sagsnummer;Sagsstatus;Hændelsestype;Hændelse;", lines[0]);
        Assert.Equal(2, lines.Length);
        // Columns are separated by semicolons and use Danish labels for status and event type; the
        // event title is the one CaseworkerWithCompany built from the CVR.
        Assert.StartsWith($"{found};Aktiv;Oversvømmelse;Skybrud {company.Cvr};", lines[1]);
        // The CPR number is exported with its last four digits masked.
        Assert.Contains(";EKS-1;Else Eksport;090970-XXXX;", lines[1]);
        Assert.DoesNotContain(notFound, csv);
        // With includeDamageTypeStatus set, the row gains a status column for each damage type.
        Assert.Contains(";Bygning: opgjort skade;", withDamageTypes);
        // The damage type export has a row per damaged object, with the object title and an amount
        // in Danish number format with a decimal comma.
        Assert.Contains($"{found};Oversvømmelse;Bygning;Kælder;0,00;", damageTypes);
        // A citizen is refused with 403 and a Danish plain-text message.
        var refused = await (await _server.SignInCitizen("0909701111", "Else Eksport")).GetAsync("api/casefiles/export?includeDamageTypeStatus=False");
        Assert.Equal(HttpStatusCode.Forbidden, refused.StatusCode);
        Assert.Equal("Du har ikke adgang til at eksportere sager.", await refused.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task The_live_search_ranks_the_caseworkers_of_readable_cases_by_how_well_the_name_matches()
    {
        var (caseworker, company, flood) = await CaseworkerWithCompany("60000001", "Lise Lund", LossEventType.Flood);
        // Two more caseworkers are added in the same company and one in a company without cases;
        // only the grants matter, so the returned clients are dropped.
        await Caseworker("60000001", "Annelise Holm", company.Id, LossEventType.Flood);
        await Caseworker("60000001", "Lisbeth Lund", company.Id, LossEventType.Flood);
        var stranger = await AddCompany("Fremmed Forsikring", "60000002");
        await Caseworker("60000002", "Lise Fremmed", stranger.Id, LossEventType.Flood);
        await FileClaim(await _server.SignInCitizen("1010701111", "Live Søg"), "1010701111", "Live Søg", company, Declared(flood), "Søgevej 1");
        // The live search runs as the first caseworker, whose company holds the one case.
        var liveSearch = new LiveSearchService(await _server.SignInProfessional("60000001", "Lise Lund"));

        // The term matches names that contain it anywhere, in any case. A name with it inside a
        // word is found, but one that only shares its first letters is not, and the caseworker of
        // the company without cases is left out.
        var found = await liveSearch.GetRankedAccessibleCaseworkers("lise");
        var exact = await liveSearch.GetRankedAccessibleCaseworkers("Lisbeth Lund");

        Assert.Equal(["Lise Lund", "Annelise Holm"], found.Select(x => x.Name));
        // The name that begins with the term ranks above the one that contains it inside a word,
        // and each hit carries its company's name.
        Assert.True(found[0].Rank > found[1].Rank);
        Assert.Equal(company.Name, found[0].CompanyName);
        // A full name puts that caseworker first.
        Assert.Equal("Lisbeth Lund", exact[0].Name);
        // Only caseworker roles were granted, so the local assessor search finds no one.
        Assert.Empty(await liveSearch.GetRankedAccessibleLocalAssessors("lise"));
        var refused = await (await _server.SignInCitizen("1010701111", "Live Søg")).GetAsync("api/livesearch/caseworkers/lise");
        Assert.Equal(HttpStatusCode.Forbidden, refused.StatusCode);
    }

    /// <summary>
    /// Holds the company's id, name and CVR as seeded, so tests can pass the id into claims and
    /// match the name and CVR in results.
    /// </summary>
    private record Company(Guid Id, string Name, string Cvr);

    private static LossEventCaseCardModel Declared(Guid lossEventId) => new() { IsDeclared = true, LossEventId = lossEventId };

    /// <summary>
    /// An undeclared event has no id, only a type, a date three days back and a description that
    /// the list later shows as its title.
    /// </summary>
    private static LossEventCaseCardModel Undeclared(LossEventType type) => new()
    {
        IsDeclared = false, LossEventType = type, LossEventDate = DateTime.Today.AddDays(-3), LossEventDescription = "Vand i kælderen"
    };

    /// <summary>A claim filed through the wizard's endpoint as the citizen; answers the case file number.</summary>
    private static async Task<string> FileClaim(HttpClient citizen, string cpr, string name, Company company, LossEventCaseCardModel lossEvent,
        string address, DamageType damageType = DamageType.Building, string policy = "POL-1", DateTime? filed = null)
        => (await new CaseFileService(citizen).CreateWizardCaseFileAsync(new CaseFileWizardModel
        {
            LossEventCaseCard = lossEvent,
            LeadInsuranceCaseCard = new LeadInsuranceCaseCardModel
            {
                InsuranceCompanyId = company.Id, InsurancePolicyNumber = policy, ClaimsFiledDate = filed ?? DateTimeOffset.Now
            },
            InjuredPartyCaseCard = new InjuredPartyCaseCardModel
            {
                Name = name, Cpr = cpr, Address = "Hjemvej 1", PostalCode = "2630", City = "Taastrup", Country = "Danmark",
                PhoneNumber = "12345678", Email = "borger@example.dk"
            },
            DamageLocationCaseCard = new DamageLocationCaseCardModel
            {
                Address = address, PostalCode = "2630", City = "Taastrup", Country = "Danmark", MunicipalityName = "Høje-Taastrup",
                MunicipalityCode = "0169"
            },
            DamagedObjectCaseCards = [new DamagedObjectCaseCardModel { CaseCardId = Guid.NewGuid(), Title = "Kælder", DamageType = damageType }]
        }))!;

    /// <summary>
    /// Maps the named optional filters onto the service's positional list call. Insurance companies
    /// and local assessors stay empty and page 1 is always asked for; a missing filter becomes an
    /// empty list, which means no filter.
    /// </summary>
    private static Task<PagingResponse<CaseFileListItemInfo>?> Search(CaseFileService service, IList<string>? term = null,
        IList<string>? lossEventTypes = null, IList<string>? lossEvents = null, IList<string>? damageTypes = null,
        IList<string>? myCases = null, int? myCasesDeadline = null, IList<string>? flows = null, IList<string>? caseworkers = null,
        IList<string>? statusMessages = null, IList<string>? caseStatuses = null, string? orderBy = null, bool? orderDesc = null)
        => service.GetCaseFilesAsync(term ?? [], lossEventTypes ?? [], lossEvents ?? [], damageTypes ?? [], [], myCases ?? [],
            myCasesDeadline, flows ?? [], caseworkers ?? [], [], statusMessages ?? [], caseStatuses ?? [], orderBy, orderDesc, 1);

    /// <summary>
    /// Returns the case file numbers of the first page in the order the server gave them, so the
    /// assertions check both membership and order.
    /// </summary>
    private static async Task<List<string?>> Numbers(CaseFileService service, IList<string>? term = null,
        IList<string>? lossEventTypes = null, IList<string>? lossEvents = null, IList<string>? damageTypes = null,
        IList<string>? myCases = null, int? myCasesDeadline = null, IList<string>? flows = null, IList<string>? caseworkers = null,
        IList<string>? statusMessages = null, IList<string>? caseStatuses = null, string? orderBy = null, bool? orderDesc = null)
        => (await Search(service, term, lossEventTypes, lossEvents, damageTypes, myCases, myCasesDeadline, flows, caseworkers,
            statusMessages, caseStatuses, orderBy, orderDesc))!.Items.Select(x => x.CaseFileNumber).ToList();

    /// <summary>A company of its own, a flood loss event named after it, and a caseworker for floods there.</summary>
    private async Task<(CaseFileService Caseworker, Company Company, Guid LossEvent)> CaseworkerWithCompany(string cvr, string name,
        LossEventType type)
    {
        // The loss event title embeds the CVR, which the export test expects in its CSV row.
        var company = await AddCompany($"Forsikring {cvr}", cvr);
        var lossEvent = await AddLossEvent($"Skybrud {cvr}", type);
        // The role is granted for the same event type as the loss event, so case files filed for
        // that event fall under it.
        return (new CaseFileService(await Caseworker(cvr, name, company.Id, type)), company, lossEvent);
    }

    private async Task<Company> AddCompany(string name, string cvr)
    {
        using var scope = _server.Services.CreateScope();
        var company = scope.ServiceProvider.GetRequiredService<IInsuranceCompanyRepository>()
            .Add(name, cvr, true, "Klausdalsbrovej 601", "Ballerup", "2750", "70112233", "post@example.dk", null);
        // The save runs on the context from the same scope as the repository, and the id is read
        // from the returned entity.
        await scope.ServiceProvider.GetRequiredService<FenrerixDbContext>().SaveChangesAsync();
        return new Company(company.CompanyId, name, cvr);
    }

    private async Task<Guid> AddLossEvent(string title, LossEventType type)
    {
        using var scope = _server.Services.CreateScope();
        // The event date lies five days back and the second date 60 days ahead; postal code 2630
        // matches the damage locations that FileClaim uses.
        var lossEvent = scope.ServiceProvider.GetRequiredService<ILossEventRepository>()
            .Add(title, type, DateTime.Today.AddDays(-5), DateTimeOffset.Now.AddDays(60), "2630");
        await scope.ServiceProvider.GetRequiredService<FenrerixDbContext>().SaveChangesAsync();
        return lossEvent.LossEventId;
    }

    /// <summary>A professional with the caseworker role for the event type in the company, signed in after the grant.</summary>
    private async Task<HttpClient> Caseworker(string cvr, string name, Guid companyId, LossEventType type)
    {
        // The first sign-in creates the user row, which UserId must find exactly once before the
        // role can be granted.
        await _server.SignInProfessional(cvr, name);
        using (var scope = _server.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<FenrerixDbContext>();
            db.UserCompanyRoles.Add(new UserCompanyRole { UserId = await UserId(cvr, name), CompanyId = companyId, RoleName = RoleNames.CaseWorker(type) });
            await db.SaveChangesAsync();
        }
        return await _server.SignInProfessional(cvr, name);
    }

    private async Task<Guid> UserId(string cvr, string name)
    {
        using var scope = _server.Services.CreateScope();
        var key = Session.ProfessionalUserKey(cvr, name);
        // SingleAsync throws when no user or more than one user has this key.
        return await scope.ServiceProvider.GetRequiredService<FenrerixDbContext>().Users.Where(x => x.UserKey == key).Select(x => x.UserId).SingleAsync();
    }

    /// <summary>Rows that other parts of the portal add to a case file (case cards, status messages), added directly in place of the computed status messages.</summary>
    private async Task AddToCaseFile(string caseFileNumber, Func<Guid, UserTransaction, object[]> rows)
    {
        using var scope = _server.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<FenrerixDbContext>();
        // The case is looked up by its number; SingleAsync throws if it is missing.
        var caseFileId = await db.CaseFiles.Where(x => x.CaseFileNumber == caseFileNumber).Select(x => x.CaseFileId).SingleAsync();
        // One system-user transaction is shared by every row, and the callers set it as each row's
        // LastChangeTransaction.
        var transaction = new UserTransaction { UserTransactionId = Guid.NewGuid(), UserId = AbstractUser.SystemUserId, Timestamp = DateTimeOffset.Now };
        db.Add(transaction);
        // Status messages already on the case are removed, so the filters see only the ones given
        // here.
        db.StatusMessages.RemoveRange(db.StatusMessages.Where(x => x.CaseFileId == caseFileId));
        db.AddRange(rows(caseFileId, transaction));
        await db.SaveChangesAsync();
    }
}
