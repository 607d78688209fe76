using System.Globalization;
using Fenrerix.Domain;
using Fenrerix.Domain.Core;

namespace Fenrerix.Server.CaseFiles;

/// <summary>
/// The case files a user finds with a search among those the user may read, in the chosen order.
/// </summary>
public static class CaseFileListing
{
    public const int PageSize = 20;

    private static readonly StringComparer Danish = StringComparer.Create(CultureInfo.GetCultureInfo("da-DK"), ignoreCase: true);

    public static List<CaseFile> Find(ICaseFileService caseFileService, User user, CaseFileSearch search)
        => search.Apply(caseFileService.GetCaseFilesReadableByUser(user), user, DateTimeOffset.Now).ToList();

    /// <summary>
    /// An order given by its CaseFileOrderByEnum name; none means by case number. Null with a message when unknown.
    /// </summary>
    public static CaseFileOrderByEnum? ParseOrderBy(string? orderBy, out string? error)
    {
        error = null;
        if (string.IsNullOrWhiteSpace(orderBy))
            return CaseFileOrderByEnum.CreatedDate;
        if (!int.TryParse(orderBy, out _) && Enum.TryParse<CaseFileOrderByEnum>(orderBy, true, out var value) && Enum.IsDefined(value))
            return value;
        error = $"Sagerne kan ikke sorteres efter \"{orderBy}\".";
        return null;
    }

    /// <summary>
    /// The case files in the order; without a direction dates run newest first and names alphabetically, as the client's
    /// order choices do. Ties are broken by case number.
    /// </summary>
    public static IEnumerable<CaseFile> Order(IEnumerable<CaseFile> caseFiles, CaseFileOrderByEnum orderBy, bool? orderDesc)
    {
        var descending = orderDesc ?? orderBy is CaseFileOrderByEnum.CreatedDate or CaseFileOrderByEnum.ClaimsReceivedDate
            or CaseFileOrderByEnum.LossEventDate;
        var ordered = orderBy switch
        {
            CaseFileOrderByEnum.ClaimsReceivedDate => By(caseFiles, x => x.LeadInsuranceCaseCard?.ClaimsFiledDate ?? DateTimeOffset.MinValue, descending),
            CaseFileOrderByEnum.LossEventDate => By(caseFiles, x => CaseFileSearch.Safe(() => x.LossEventCaseCard?.LossEventDate) ?? DateTime.MinValue, descending),
            CaseFileOrderByEnum.Claimant => By(caseFiles, x => x.InjuredPartyName ?? "", descending, Danish),
            CaseFileOrderByEnum.Remedy => By(caseFiles, x => x.DamageLocation ?? "", descending, Danish),
            _ => By(caseFiles, x => x.CaseFileYear, descending)
        };
        return descending
            ? ordered.ThenByDescending(x => x.CaseFileYear).ThenByDescending(x => x.CaseFileSequenceNumber)
            : ordered.ThenBy(x => x.CaseFileYear).ThenBy(x => x.CaseFileSequenceNumber);
    }

    private static IOrderedEnumerable<CaseFile> By<TKey>(IEnumerable<CaseFile> caseFiles, Func<CaseFile, TKey> key, bool descending,
        IComparer<TKey>? comparer = null)
        => descending ? caseFiles.OrderByDescending(key, comparer) : caseFiles.OrderBy(key, comparer);
}
