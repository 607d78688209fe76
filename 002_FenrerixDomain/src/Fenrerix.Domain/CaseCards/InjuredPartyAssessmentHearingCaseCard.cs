/*
 * Opens a hearing on a damage assessment card by storing an optional comment and the referenced
 * assessment's ID. Its title and header are derived from that assessment on the same case file,
 * and only caseworkers may change or delete it.
 */
using System.ComponentModel.DataAnnotations;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain.CaseCards;

[CaseCardType(CaseCardType.InjuredPartyAssessmentHearing)]
public class InjuredPartyAssessmentHearingCaseCard : CaseCard
{
    /// <summary>
    /// Optional comment.
    /// </summary>
    [StringLength(250)]
    public string? Comment { get; set; }

    /// <summary>
    /// Required the case card to orient the response.
    /// </summary>
    [Required]
    public Guid? DamageAssessmentCaseCardId
    {
        get; set;
    }

    public string? Title
    {
        // Null when the ID is null or matches no assessment card; more than one match makes
        // SingleOrDefault throw.
        get =>
            CaseFile.DamageAssessmentCaseCards.SingleOrDefault(x => x.CaseCardId == DamageAssessmentCaseCardId)?.Title;
    }

    public override string CaseCardHeader => $"Partshøring af skadesopgørelse: {Title}";

    public override bool IsAuthorizedToRead(CaseFileRole caseFileRole) => CaseFileRole.All.HasFlag(caseFileRole);

    public override bool IsAuthorizedToModify(CaseFileRole caseFileRole) => caseFileRole == CaseFileRole.Caseworker;

    public override bool IsAuthorizedToDelete(CaseFileRole caseFileRole) => caseFileRole == CaseFileRole.Caseworker;

    public override bool AllowAttachments() => false;
}
