/*
 * Case card recording how a case ended: a required status, an optional comment and an optional
 * completion date. Five roles may read it, only a caseworker may change it, no role may delete it,
 * and it takes no attachments.
 */
using System.ComponentModel.DataAnnotations;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain.CaseCards;

[CaseCardType(CaseCardType.CaseCompletion)]
public class CaseCompletionCaseCard : CaseCard
{
    [Required]
    public CaseStatusEnum Status { get; set; }

    [StringLength(250)]
    public string? Comment { get; set; }

    /// <summary>
    /// Nullable, so the card can exist with no completion date set.
    /// </summary>
    public DateTimeOffset? CompletionDate { get; set; }

    public override string CaseCardHeader => EnumHelper.GetDisplayName(GetCaseCardType());

    public override bool IsAuthorizedToRead(CaseFileRole caseFileRole)
    {
        return (CaseFileRole.Administrator | CaseFileRole.Caseworker | CaseFileRole.LocalAssessor | CaseFileRole.InjuredParty | CaseFileRole.SuperVisor)
            .HasFlag(caseFileRole);
    }

    public override bool IsAuthorizedToModify(CaseFileRole caseFileRole)
    {
        return caseFileRole == CaseFileRole.Caseworker;
    }

    public override bool IsAuthorizedToDelete(CaseFileRole caseFileRole)
    {
        return false;
    }

    public override bool AllowAttachments()
    {
        return false;
    }
}
