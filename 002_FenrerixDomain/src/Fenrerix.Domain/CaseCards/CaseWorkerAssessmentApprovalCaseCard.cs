/*
 * Records a caseworker's approval or rejection of one damage assessment, with an optional comment,
 * and links it by id to an assessment card in the same case file.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain.CaseCards;

[CaseCardType(CaseCardType.CaseWorkerAssessmentApproval)]
public class CaseWorkerAssessmentApprovalCaseCard : CaseCard
{
    [Required]
    public bool IsApproved { get; set; }

    [StringLength(250)]
    public string Comment { get; set; }

    [Required]
    public Guid? DamageAssessmentCaseCardId { get; set; }

    /// <summary>
    /// Requires CaseFile and its DamageAssessmentCaseCards to be loaded. Returns null when no card
    /// has the id, and SingleOrDefault throws if two cards do.
    /// </summary>
    public string Title => CaseFile.DamageAssessmentCaseCards
        .SingleOrDefault(x => x.CaseCardId == DamageAssessmentCaseCardId)?.Title;

    public override string CaseCardHeader => $"Godkendelse af skadesopgørelse: {Title}";

    public override bool IsAuthorizedToRead(CaseFileRole caseFileRole)
    {
        // HasFlag passes when every bit of caseFileRole lies in this mask, so listed roles and
        // combinations of them pass; a zero value always passes.
        return (CaseFileRole.Administrator |
                CaseFileRole.Caseworker |
                CaseFileRole.LocalAssessor |
                CaseFileRole.InjuredParty |
                CaseFileRole.Caseworker).HasFlag(caseFileRole);
    }

    public override bool IsAuthorizedToModify(CaseFileRole caseFileRole)
    {
        // Requires exactly Caseworker; a combined flag value that includes Caseworker fails this
        // equality.
        return caseFileRole == CaseFileRole.Caseworker;
    }

    public override bool IsAuthorizedToDelete(CaseFileRole caseFileRole)
    {
        return caseFileRole == CaseFileRole.Caseworker;
    }

    public override bool AllowAttachments() => false;
}
