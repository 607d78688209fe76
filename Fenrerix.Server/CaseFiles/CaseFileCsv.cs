/*
 * Builds two CSV exports of case files as byte arrays. CaseFiles writes one line per case and
 * DamageTypes writes one line per case and damage type. Each puts a header line first and then its
 * value lines into one list, which Write joins with semicolons and CRLF, quoting fields where
 * needed and prefixing the UTF-8 byte-order mark. Amounts come from each case's accounting
 * overview, and header names and values are taken in the same order from the same tables, so the
 * columns line up.
 */
using System.Globalization;
using System.Text;
using Fenrerix.Domain;
using Fenrerix.Domain.Accounting;
using Fenrerix.Domain.Core;

namespace Fenrerix.Server.CaseFiles;

/// <summary>
/// Found case files as a CSV file that Danish Excel opens directly: UTF-8 with byte-order mark, semicolon between
/// columns, Danish numbers and dates, plain Danish column names. CPR numbers are masked as in the list.
/// </summary>
public static class CaseFileCsv
{
    /// <summary>
    /// With da-DK the decimal separator is a comma, so 1234.5 formatted as "0.00" becomes
    /// "1234,50".
    /// </summary>
    private static readonly CultureInfo Danish = CultureInfo.GetCultureInfo("da-DK");

    /// <summary>
    /// Each entry holds both the column name and how its value is read, so the header and every
    /// line follow one order.
    /// </summary>
    private static readonly (string Name, Func<AccountingOverview, decimal> Value)[] Accounting =
    [
        ("Opgjort skade", x => x.AssessedLoss),
        ("Opgjort selvrisiko", x => x.AssessedDeductible),
        ("Opgjort erstatning", x => x.AssessedReimbursement),
        ("Afregnet skade", x => x.ReimbursedLoss),
        ("Afregnet selvrisiko", x => x.ReimbursedDeductible),
        ("Udbetalt erstatning", x => x.ReimbursedPaidOut),
    ];

    /// <summary>
    /// Names are lower case because CaseFiles puts them after a damage type name ("Type: opgjort
    /// skade"), while DamageTypes capitalizes them for its header.
    /// </summary>
    private static readonly (string Name, Func<AccountingOverview.DamageTypeAccounting, decimal> Value)[] DamageTypeAccounting =
    [
        ("opgjort skade", x => x.AssessedLoss),
        ("afregnet skade", x => x.AccumulatedLoss),
        ("resterende skade", x => x.RemainingLoss),
        ("opgjort selvrisiko", x => x.AssessedDeductible),
        ("afregnet selvrisiko", x => x.AccumulatedDeductible),
        ("resterende selvrisiko", x => x.RemainingDeductible),
        ("opgjort erstatning", x => x.AssessedReimbursement),
        ("udbetalt erstatning", x => x.AccumulatedReimbursement),
        ("resterende erstatning", x => x.RemainingReimbursement),
    ];

    /// <summary>
    /// One line per case file; with the damage-type status also the accounting of every damage type, each in its own columns.
    /// </summary>
    public static byte[] CaseFiles(IEnumerable<CaseFile> caseFiles, bool includeDamageTypeStatus)
    {
        // Sorted once and used for both the header and every line, so each damage type's columns
        // sit in the same place. Every enum value gets columns, even one that no case has.
        var damageTypes = Enum.GetValues<DamageType>().OrderBy(x => x.GetSortOrder()).ToList();
        var header = new List<string>
        {
            "Sagsnummer", "Sagsstatus", "Hændelsestype", "Hændelse", "Hændelsesdato", "Anmeldt", "Forsikringsselskab",
            "Policenummer", "Skadelidte", "CPR/CVR", "Telefon", "E-mail", "Skadested", "Postnummer", "By", "Kommune",
            "Skadetyper", "Sagsbehandler", "Taksatorer"
        };
        header.AddRange(Accounting.Select(x => x.Name));
        if (includeDamageTypeStatus)
            header.AddRange(damageTypes.SelectMany(type => DamageTypeAccounting.Select(x => $"{type.GetDisplayName()}: {x.Name}")));

        var lines = new List<IEnumerable<string?>> { header };
        foreach (var caseFile in caseFiles)
        {
            var overview = Overview(caseFile);
            // 19 case columns and then 6 accounting amounts, matching the header built above.
            var line = CaseFileColumns(caseFile).Concat(Accounting.Select(x => Amount(x.Value(overview))));
            // A case with no accounting for a type still gets that type's 9 columns, each "0,00",
            // so later columns do not shift.
            if (includeDamageTypeStatus)
                line = line.Concat(damageTypes.SelectMany(type => overview.DamageTypeAccountingDict.TryGetValue(type, out var accounting)
                    ? DamageTypeAccounting.Select(x => Amount(x.Value(accounting)))
                    : DamageTypeAccounting.Select(_ => Amount(0))));
            lines.Add(line.ToList());
        }
        return Write(lines);
    }

    /// <summary>
    /// One line per case file and damage type on it (from its damaged objects or its accounting).
    /// </summary>
    public static byte[] DamageTypes(IEnumerable<CaseFile> caseFiles)
    {
        var header = new List<string> { "Sagsnummer", "Hændelsestype", "Skadetype", "Skadede genstande", "Forventet skade" };
        // "opgjort skade" becomes "Opgjort skade".
        header.AddRange(DamageTypeAccounting.Select(x => char.ToUpper(x.Name[0]) + x.Name[1..]));

        var lines = new List<IEnumerable<string?>> { header };
        foreach (var caseFile in caseFiles)
        {
            var overview = Overview(caseFile);
            // The union gives each type once, whether it comes from the damaged objects, the
            // accounting or both. A type known only from accounting gets a line with an empty list
            // of objects.
            var types = caseFile.GetDamagedObjectDamageTypes().Union(overview.DamageTypeAccountingDict.Keys).OrderBy(x => x.GetSortOrder());
            foreach (var type in types)
            {
                // A type with no accounting gets a new, empty DamageTypeAccounting, so its amount
                // columns are still written.
                var accounting = overview.DamageTypeAccountingDict.GetValueOrDefault(type) ?? new AccountingOverview.DamageTypeAccounting();
                lines.Add(new[]
                {
                    caseFile.CaseFileNumber, caseFile.LossEventType.GetDisplayName(), type.GetDisplayName(),
                    string.Join(", ", caseFile.DamagedObjectCaseCards.Where(x => x.DamageType == type).Select(x => x.Title)),
                    Amount(caseFile.GetExpectedLossForDamageType(type))
                }.Concat(DamageTypeAccounting.Select(x => Amount(x.Value(accounting)))).ToList());
            }
        }
        return Write(lines);
    }

    private static IEnumerable<string?> CaseFileColumns(CaseFile caseFile)
    {
        var injuredParty = caseFile.InjuredPartyCaseCard;
        var location = caseFile.DamageLocationCaseCard;
        yield return caseFile.CaseFileNumber;
        yield return caseFile.CaseClosed ? "Afsluttet" : "Aktiv";
        // The event type is shown only when there is a loss event card; otherwise the field is
        // empty.
        yield return caseFile.LossEventCaseCard == null ? null : caseFile.LossEventType.GetDisplayName();
        yield return CaseFileSearch.Safe(() => caseFile.LossEventCaseCard?.Title);
        yield return Date(CaseFileSearch.Safe(() => caseFile.LossEventCaseCard?.LossEventDate));
        yield return Date(caseFile.LeadInsuranceCaseCard?.ClaimsFiledDate?.LocalDateTime);
        yield return caseFile.LeadInsuranceCaseCard?.InsuranceCompany?.Name;
        yield return caseFile.InsurancePolicyNumber;
        yield return injuredParty?.Name;
        // A CPR longer than 4 characters keeps all but its last four: "0101901234" becomes
        // "010190-XXXX". With no such CPR, the CVR is shown instead.
        yield return injuredParty?.Cpr is { Length: > 4 } cpr ? cpr[..^4] + "-XXXX" : injuredParty?.Cvr;
        yield return injuredParty?.PhoneNumber;
        yield return injuredParty?.Email;
        yield return location?.Address;
        yield return location?.PostalCode;
        yield return location?.City;
        yield return location?.MunicipalityName;
        yield return string.Join(", ", caseFile.GetDamagedObjectDamageTypes().OrderBy(x => x.GetSortOrder()).Select(x => x.GetDisplayName()));
        yield return caseFile.CaseworkerCaseCard?.User?.Name;
        // Assessors without a user or a name are left out of the list.
        yield return string.Join(", ", caseFile.LocalAssessorCaseCards.Select(x => x.User?.Name).Where(x => x != null));
    }

    /// <summary>The domain's accounting overview of the case; empty when the case has no accounting to give one from.</summary>
    private static AccountingOverview Overview(CaseFile caseFile)
    {
        return CaseFileSearch.Safe(caseFile.GetAccountingOverview) ?? new AccountingOverview();
    }

    /// <summary>
    /// Without grouping: a million is "1000000,00".
    /// </summary>
    private static string Amount(decimal amount) => amount.ToString("0.00", Danish);

    /// <summary>
    /// A null date gives a null field, which Field writes as empty.
    /// </summary>
    private static string? Date(DateTime? date) => date?.ToString("dd-MM-yyyy", Danish);

    private static byte[] Write(IEnumerable<IEnumerable<string?>> lines)
    {
        var text = new StringBuilder();
        foreach (var line in lines)
            text.Append(string.Join(';', line.Select(Field))).Append("\r\n");
        // The byte-order mark comes first so that Excel reads the text as UTF-8.
        return [.. Encoding.UTF8.GetPreamble(), .. Encoding.UTF8.GetBytes(text.ToString())];
    }

    private static string Field(string? value)
    {
        value ??= "";
        // Only a value holding a semicolon, a quote or a line break is quoted, with its inner
        // quotes doubled: a "b" becomes "a ""b""".
        return value.IndexOfAny([';', '"', '\r', '\n']) >= 0 ? $"\"{value.Replace("\"", "\"\"")}\"" : value;
    }
}
