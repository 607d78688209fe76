/*
 * Records an injured party's answer to an assessment hearing card: whether the assessment is
 * accepted, plus an optional comment. Its title and header come from the referenced hearing card
 * on the same case file. Caseworkers and injured parties may change or delete it.
 */
using System.ComponentModel.DataAnnotations;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain.CaseCards;

[CaseCardType(CaseCardType.InjuredPartyAssessmentHearingApproval)]
public class InjuredPartyAssessmentHearingApprovalCaseCard : CaseCard
{
    /// <summary>
    /// True if the injured party accepts the assessment, otherwise false.
    /// </summary>
    public bool IsApproved { get; set; } = false;

    /// <summary>
    /// Optional comment.
    /// </summary>
    [StringLength(250)]
    public string? Comment { get; set; }

    /// <summary>
    /// Required the case card to orient the response.
    /// </summary>
    [Required]
    public Guid? InjuredPartyAssessmentHearingCaseCardId
    {
        get; set;
    }

    public string? Title
    {
        // Looked up on every read. It is null when the ID is null or no card matches, which leaves
        // the header with an empty title, and SingleOrDefault throws if two cards share the ID.
        get =>
            CaseFile.InjuredPartyAssessmentHearingCaseCards.SingleOrDefault(x => x.CaseCardId == InjuredPartyAssessmentHearingCaseCardId)?.Title;
    }

    public override string CaseCardHeader => $"Svar på partshøring: {Title}";

    public override bool IsAuthorizedToRead(CaseFileRole caseFileRole) => CaseFileRole.All.HasFlag(caseFileRole);

    public override bool IsAuthorizedToModify(CaseFileRole caseFileRole) => caseFileRole is CaseFileRole.Caseworker or CaseFileRole.InjuredParty;

    public override bool IsAuthorizedToDelete(CaseFileRole caseFileRole) => caseFileRole is CaseFileRole.Caseworker or CaseFileRole.InjuredParty;

    public override bool AllowAttachments() => false;
}
