/*
 * Case card for the case-file fee, holding only a comment. Administrators, caseworkers and
 * supervisors may read it, caseworkers alone may edit or delete it, and it takes no attachments.
 */
using System.ComponentModel.DataAnnotations;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain.CaseCards;

[CaseCardType(CaseCardType.FeeCaseFile)]
public class FeeCaseFileCaseCard : CaseCard
{
    [StringLength(256)]
    public string? Comment { get; set; }

    public override string CaseCardHeader => EnumHelper.GetDisplayName(GetCaseCardType());

    public override bool IsAuthorizedToRead(CaseFileRole caseFileRole)
    {
        // HasFlag passes only roles whose bits all fall within these three flags.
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
        return false;
    }
}
