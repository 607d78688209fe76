using Fenrerix.Domain;
using Fenrerix.Domain.Core;

namespace Fenrerix.Server.CaseFiles;

/// <summary>
/// The search of the case-file list as the client sends it: every list arrives as ONE comma-joined string, and an
/// empty (or missing) value means no filter.
/// </summary>
public class CaseFileSearchQuery
{
    /// <summary>Free text: every word must be found in the case number, injured party, address, policy number, …</summary>
    public string? SearchTerms { get; set; }

    /// <summary>LossEventType names.</summary>
    public string? LossEventTypes { get; set; }

    /// <summary>Loss-event ids, or the "undeclared" pseudo-ids of <see cref="UndeclaredLossEventGuidHelper"/>.</summary>
    public string? LossEvents { get; set; }

    /// <summary>DamageType names: cases with a damaged object of that type.</summary>
    public string? DamageTypes { get; set; }

    /// <summary>CVR numbers of the lead insurance company.</summary>
    public string? InsuranceCompanies { get; set; }

    /// <summary>SelectFlow names: cases with a complaint, or with a supervisory review.</summary>
    public string? Flows { get; set; }

    /// <summary>MyCasesFilter names: where I am the caseworker, or an appointed local assessor.</summary>
    public string? MyCases { get; set; }

    /// <summary>Cases with an outstanding status message of mine whose deadline runs out within this many days.</summary>
    public int? MyCasesDeadline { get; set; }

    /// <summary>User ids of the caseworker on the case.</summary>
    public string? Caseworkers { get; set; }

    /// <summary>User ids of an appointed local assessor.</summary>
    public string? LocalAssessors { get; set; }

    /// <summary>Status message method names: cases having that outstanding status message.</summary>
    public string? StatusMessages { get; set; }

    /// <summary>CaseStatusFilter names.</summary>
    public string? CaseStatuses { get; set; }
}

/// <summary>
/// A parsed case-file search: the filters, each a set of allowed values (empty = no filter), that all must hold.
/// Values within one filter are alternatives; a loss-event type and a loss event are alternatives of one tree filter.
/// </summary>
public class CaseFileSearch
{
    public IReadOnlyList<string> Words { get; private init; } = [];
    public IReadOnlySet<LossEventType> LossEventTypes { get; private init; } = new HashSet<LossEventType>();
    public IReadOnlySet<Guid> LossEvents { get; private init; } = new HashSet<Guid>();
    public IReadOnlySet<DamageType> DamageTypes { get; private init; } = new HashSet<DamageType>();
    public IReadOnlySet<string> InsuranceCompanies { get; private init; } = new HashSet<string>();
    public IReadOnlySet<SelectFlow> Flows { get; private init; } = new HashSet<SelectFlow>();
    public IReadOnlySet<MyCasesFilter> MyCases { get; private init; } = new HashSet<MyCasesFilter>();
    public int? MyCasesDeadline { get; private init; }
    public IReadOnlySet<Guid> Caseworkers { get; private init; } = new HashSet<Guid>();
    public IReadOnlySet<Guid> LocalAssessors { get; private init; } = new HashSet<Guid>();
    public IReadOnlySet<string> StatusMessages { get; private init; } = new HashSet<string>();
    public IReadOnlySet<CaseStatusFilter> CaseStatuses { get; private init; } = new HashSet<CaseStatusFilter>();

    /// <summary>
    /// The search, or null with a Danish message naming the value that could not be read.
    /// </summary>
    public static CaseFileSearch? Parse(CaseFileSearchQuery query, out string? error)
    {
        error = null;
        var errors = new List<string>();
        var search = new CaseFileSearch
        {
            Words = Split(query.SearchTerms).SelectMany(x => x.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                .Select(Normalize).Where(x => x.Length > 0).Distinct().ToList(),
            LossEventTypes = Enums<LossEventType>(query.LossEventTypes, "hændelsestype", errors),
            LossEvents = Guids(query.LossEvents, "hændelse", errors),
            DamageTypes = Enums<DamageType>(query.DamageTypes, "skadetype", errors),
            InsuranceCompanies = Split(query.InsuranceCompanies).ToHashSet(),
            Flows = Enums<SelectFlow>(query.Flows, "klage- eller tilsynsforløb", errors),
            MyCases = Enums<MyCasesFilter>(query.MyCases, "valg under mine sager", errors),
            MyCasesDeadline = query.MyCasesDeadline,
            Caseworkers = Guids(query.Caseworkers, "sagsbehandler", errors),
            LocalAssessors = Guids(query.LocalAssessors, "taksator", errors),
            StatusMessages = Split(query.StatusMessages).ToHashSet(),
            CaseStatuses = Enums<CaseStatusFilter>(query.CaseStatuses, "sagsstatus", errors),
        };
        if (query.MyCasesDeadline < 0)
            errors.Add("Fristen under mine sager kan ikke være negativ.");
        if (errors.Count == 0)
            return search;
        error = string.Join(" ", errors);
        return null;
    }

    /// <summary>
    /// The case files among the readable ones (each with the user's role on it) that match every filter.
    /// </summary>
    public IEnumerable<CaseFile> Apply(IEnumerable<CaseFile> readable, User user, DateTimeOffset now)
    {
        foreach (var caseFile in readable)
        {
            var role = CaseFileService.DetermineUserRole(caseFile, user);
            if (role != CaseFileRole.None && Matches(caseFile, user, role, now))
                yield return caseFile;
        }
    }

    public bool Matches(CaseFile caseFile, User user, CaseFileRole role, DateTimeOffset now)
    {
        if (Words.Count > 0)
        {
            var texts = SearchableTexts(caseFile).Where(x => !string.IsNullOrEmpty(x)).Select(Normalize).ToList();
            if (!Words.All(word => texts.Any(text => text.Contains(word))))
                return false;
        }
        if ((LossEventTypes.Count > 0 || LossEvents.Count > 0) && !MatchesLossEvent(caseFile))
            return false;
        if (DamageTypes.Count > 0 && !caseFile.DamagedObjectCaseCards.Any(x => DamageTypes.Contains(x.DamageType)))
            return false;
        if (InsuranceCompanies.Count > 0 && !InsuranceCompanies.Contains(caseFile.LeadInsuranceCaseCard?.InsuranceCompany?.CvrNumber ?? ""))
            return false;
        if (Flows.Count > 0 && !Flows.Any(flow => flow switch
            {
                SelectFlow.Complaint => caseFile.ComplaintCaseCards.Count > 0,
                SelectFlow.SupervisoryApproval => caseFile.ReviewCaseCards.Count > 0,
                _ => false
            }))
            return false;
        if (MyCases.Count > 0 && !MyCases.Any(mine => mine switch
            {
                MyCasesFilter.Sagsbehandler => caseFile.CaseworkerCaseCard?.UserId == user.UserId,
                MyCasesFilter.Taksator => caseFile.LocalAssessorCaseCards.Any(x => x.UserId == user.UserId),
                _ => false
            }))
            return false;
        if (MyCasesDeadline is { } days)
        {
            var last = now.Date.AddDays(days + 1);
            if (!OutstandingFor(caseFile, role).Any(x => x.Deadline is { } deadline && deadline < last
                                                         && (x.ResponsibleCaseFileRole == null || x.ResponsibleCaseFileRole == role)))
                return false;
        }
        if (Caseworkers.Count > 0 && !(caseFile.CaseworkerCaseCard is { } caseworker && Caseworkers.Contains(caseworker.UserId)))
            return false;
        if (LocalAssessors.Count > 0 && !caseFile.LocalAssessorCaseCards.Any(x => LocalAssessors.Contains(x.UserId)))
            return false;
        if (StatusMessages.Count > 0 && !OutstandingFor(caseFile, role).Any(x => StatusMessages.Contains(x.MethodName)))
            return false;
        if (CaseStatuses.Count > 0 && !CaseStatuses.Contains(caseFile.CaseClosed ? CaseStatusFilter.Closed : CaseStatusFilter.Active))
            return false;
        return true;
    }

    /// <summary>
    /// The loss-event tree: the case's type is chosen, or its declared loss event, or (by the pseudo-id) the undeclared
    /// loss events of its type.
    /// </summary>
    private bool MatchesLossEvent(CaseFile caseFile)
    {
        var card = caseFile.LossEventCaseCard;
        if (card == null)
            return false;
        if (LossEventTypes.Contains(caseFile.LossEventType))
            return true;
        return LossEvents.Contains(LossEventKey(caseFile));
    }

    /// <summary>
    /// The id the case's loss event is filtered and counted by: the declared loss event, or the undeclared pseudo-id of its type.
    /// </summary>
    public static Guid LossEventKey(CaseFile caseFile)
        => caseFile.LossEventCaseCard is { IsDeclared: true, LossEventId: { } id }
            ? id
            : UndeclaredLossEventGuidHelper.GetUndeclaredGuid(caseFile.LossEventType);

    /// <summary>The status messages on the case that the user's role on it may read.</summary>
    private static IEnumerable<StatusMessage> OutstandingFor(CaseFile caseFile, CaseFileRole role)
        => caseFile.StatusMessages.Where(x => x.ReadCaseFileRole == CaseFileRole.None || x.ReadCaseFileRole.HasFlag(role));

    private static IEnumerable<string?> SearchableTexts(CaseFile caseFile)
    {
        yield return caseFile.CaseFileNumber;
        if (caseFile.InjuredPartyCaseCard is { } injuredParty)
        {
            yield return injuredParty.Name;
            yield return injuredParty.Cpr;
            yield return injuredParty.Cvr;
            yield return injuredParty.Email;
            yield return injuredParty.PhoneNumber;
        }
        if (caseFile.DamageLocationCaseCard is { } location)
        {
            yield return location.Address;
            yield return location.PostalCode;
            yield return location.City;
            yield return location.MunicipalityName;
        }
        yield return caseFile.InsurancePolicyNumber;
        yield return caseFile.LeadInsuranceCaseCard?.InsuranceCompany?.Name;
        yield return Safe(() => caseFile.LossEventCaseCard?.Title);
        yield return caseFile.CaseworkerCaseCard?.User?.Name;
        foreach (var assessor in caseFile.LocalAssessorCaseCards)
            yield return assessor.User?.Name;
        foreach (var damagedObject in caseFile.DamagedObjectCaseCards)
            yield return damagedObject.Title;
    }

    /// <summary>Lower case, without dashes, so "010180-1234" finds a CPR number and "N-25-1" a case number either way.</summary>
    private static string Normalize(string text) => text.Replace("-", "").ToLowerInvariant();

    private static IEnumerable<string> Split(string? list)
        => (list ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    private static HashSet<T> Enums<T>(string? list, string what, List<string> errors) where T : struct, Enum
    {
        var values = new HashSet<T>();
        foreach (var name in Split(list))
        {
            if (!int.TryParse(name, out _) && Enum.TryParse<T>(name, true, out var value) && Enum.IsDefined(value))
                values.Add(value);
            else
                errors.Add($"Ukendt {what}: \"{name}\".");
        }
        return values;
    }

    private static HashSet<Guid> Guids(string? list, string what, List<string> errors)
    {
        var values = new HashSet<Guid>();
        foreach (var id in Split(list))
        {
            if (Guid.TryParse(id, out var value))
                values.Add(value);
            else
                errors.Add($"Ukendt {what}: \"{id}\".");
        }
        return values;
    }

    public static T? Safe<T>(Func<T> value)
    {
        try
        {
            return value();
        }
        catch (Exception e) when (e is NullReferenceException or InvalidOperationException)
        {
            return default;
        }
    }
}
