/*
 * Case card asking for a dispensation, with a required title and comment. Approval cards locate it
 * by CaseCardId and reuse its title. Three roles may read it, and only caseworkers may edit or
 * delete it.
 */
using System.ComponentModel.DataAnnotations;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain.CaseCards;

[CaseCardType(CaseCardType.DispensationRequest)]
public class DispensationRequestCaseCard : CaseCard
{
    [Required]
    public string? Title { get; set; }

    [Required]
    [StringLength(256)]
    public string Comment { get; set; } = null!;

    public override string CaseCardHeader => EnumHelper.GetDisplayName(GetCaseCardType()) + ": " + Title;

    public override bool IsAuthorizedToRead(CaseFileRole caseFileRole)
    {
        return (CaseFileRole.Administrator | CaseFileRole.Caseworker | CaseFileRole.SuperVisor)
            .HasFlag(caseFileRole);
    }

    public override bool IsAuthorizedToModify(CaseFileRole caseFileRole)
    {
        return caseFileRole == CaseFileRole.Caseworker;
    }

    public override bool IsAuthorizedToDelete(CaseFileRole caseFileRole)
    {
        return caseFileRole == CaseFileRole.Caseworker;
    }

    public override bool AllowAttachments()
    {
        return true;
    }
}
