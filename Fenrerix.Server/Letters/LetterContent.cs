/*
 * TypeOf picks the letter template from the card model's type, and ValuesOf fills that template's
 * keys: first the keys every letter shares, taken from the case file, then the keys of the model's
 * own letter. Values the case file lacks are null. Dates and amounts are formatted with Danish
 * culture through Date and Kroner. A reimbursement's deductible is derived as the summed expenses
 * minus the amount paid out.
 */
using System.Globalization;
using Fenrerix.Domain;
using Fenrerix.Domain.Core;
using Fenrerix.Models.CaseCards;

namespace Fenrerix.Server.Letters;

/// <summary>
/// Which letter a card's model gives, and the values its template is filled with: from the case file (the injured
/// party as recipient, the damage location, the event, the lead insurance company) and from the card model.
/// </summary>
public static class LetterContent
{
    private static readonly CultureInfo Danish = CultureInfo.GetCultureInfo("da-DK");

    /// <summary>
    /// Any other model gives null, meaning no letter.
    /// </summary>
    public static TemplateType? TypeOf(CaseCardModel model) => model switch
    {
        CaseworkerCaseCardModel => TemplateType.CaseFilingReceiptToOwner,
        InjuredPartyAssessmentHearingCaseCardModel => TemplateType.InjuredPartyAssessmentHearing,
        CaseWorkerAssessmentApprovalCaseCardModel => TemplateType.CaseworkerAssessmentApproval,
        ReimburseCaseCardModel => TemplateType.Reimbursement,
        CaseCompletionCaseCardModel => TemplateType.CaseCompletion,
        _ => null
    };

    /// <param name="userName">The name of a user by id (the caseworker named on a caseworker card).</param>
    public static Dictionary<string, string?> ValuesOf(CaseFile caseFile, CaseCardModel model, string sender, Func<Guid, string?> userName)
    {
        // Without an injured party card, all recipient fields are null.
        var injuredParty = caseFile.InjuredPartyCaseCard;
        var values = new Dictionary<string, string?>
        {
            ["Sagsnummer"] = caseFile.CaseFileNumber,
            ["Dato"] = Date(DateTimeOffset.Now),
            ["Modtager"] = injuredParty?.Name,
            ["ModtagerAdresse"] = injuredParty?.Address,
            ["ModtagerPostnrBy"] = injuredParty == null ? null : $"{injuredParty.PostalCode} {injuredParty.City}".Trim(),
            ["Skadested"] = caseFile.DamageLocation,
            ["Hændelse"] = caseFile.LossEventCaseCard?.Title,
            ["Forsikringsselskab"] = caseFile.LeadInsuranceCaseCard?.InsuranceCompany?.Name,
            ["Policenummer"] = caseFile.InsurancePolicyNumber,
            ["Afsender"] = sender
        };
        switch (model)
        {
            case CaseworkerCaseCardModel caseworker:
                // Falls back to the sender when the user's name is not found.
                values["Sagsbehandler"] = userName(caseworker.UserId) ?? sender;
                values["Tilknyttet"] = Date(caseworker.AssociationDate ?? DateTimeOffset.Now);
                break;
            case InjuredPartyAssessmentHearingCaseCardModel hearing:
                Assessment(values, caseFile, hearing.DamageAssessmentCaseCardId);
                values["Kommentar"] = hearing.Comment;
                break;
            case CaseWorkerAssessmentApprovalCaseCardModel approval:
                Assessment(values, caseFile, approval.DamageAssessmentCaseCardId);
                // A null approval reads the same as a refusal.
                values["Afgørelse"] = approval.IsApproved == true ? "godkendt" : "ikke godkendt";
                values["Kommentar"] = approval.Comment;
                break;
            case ReimburseCaseCardModel reimburse:
                // A null list counts as no items, so the loss is 0.
                var items = reimburse.ExpenseItems ?? [];
                var loss = items.Sum(x => x.ExpenseAmount);
                values["Skadetype"] = reimburse.DamageType.GetDisplayName().ToLower(Danish);
                // One line per item, with blank category or description skipped; example: category
                // "Tag", no description, 1500 gives "- Tag 1.500,00 kr.".
                values["Poster"] = string.Join("\n", items.Select(x =>
                    $"- {string.Join(": ", new[] { x.Category, x.Description }.Where(s => !string.IsNullOrWhiteSpace(s)))} {Kroner(x.ExpenseAmount)}"));
                values["TabIAlt"] = Kroner(loss);
                values["Udbetaling"] = Kroner(reimburse.ReimburseAmount);
                // Example: items of 12,000 and 3,000 with 13,500 paid out give a total of
                // 15.000,00 kr. and a deductible of 1.500,00 kr.; the result is negative when more
                // is paid than lost.
                values["Selvrisiko"] = Kroner(loss - reimburse.ReimburseAmount);
                // A creditor card with that id first, then the injured party if its card has the
                // id, otherwise null.
                values["Kreditor"] = caseFile.CreditorCaseCards.FirstOrDefault(x => x.CaseCardId == reimburse.CreditorId)?.Name
                                     ?? (injuredParty?.CaseCardId == reimburse.CreditorId ? injuredParty.Name : null);
                break;
            case CaseCompletionCaseCardModel completion:
                values["Status"] = completion.Status.GetDisplayName().ToLower(Danish);
                // Set only for a closed case; any other status leaves it null.
                values["Afslutningsdato"] = completion.Status == CaseStatusEnum.Closed ? Date(completion.CompletionDate ?? DateTimeOffset.Now) : null;
                values["Kommentar"] = completion.Comment;
                break;
        }
        return values;
    }

    private static void Assessment(Dictionary<string, string?> values, CaseFile caseFile, Guid? assessmentId)
    {
        var assessment = caseFile.DamageAssessmentCaseCards.FirstOrDefault(x => x.CaseCardId == assessmentId);
        // With no id or no matching card, the keys are not added at all rather than set to null.
        if (assessment == null)
            return;
        // Both keys get the same title.
        values["Titel"] = values["Skadesopgørelse"] = Safe(() => assessment.Title);
        values["OpgjortTab"] = Kroner(assessment.TotalLossAmount);
    }

    /// <summary>
    /// Only these two exception types become null; any other propagates.
    /// </summary>
    private static string? Safe(Func<string?> value)
    {
        try
        {
            return value();
        }
        catch (Exception e) when (e is InvalidOperationException or NullReferenceException)
        {
            return null;
        }
    }

    /// <summary>
    /// Converted to the server's local time first, then written as day, full Danish month name and
    /// year.
    /// </summary>
    public static string Date(DateTimeOffset date) => date.ToLocalTime().ToString("d. MMMM yyyy", Danish);

    /// <summary>
    /// Example: 1234.5 gives "1.234,50 kr.".
    /// </summary>
    public static string Kroner(decimal amount) => amount.ToString("N2", Danish) + " kr.";
}
