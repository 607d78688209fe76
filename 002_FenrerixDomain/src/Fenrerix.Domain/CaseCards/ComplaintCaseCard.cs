/*
 * Case card for a complaint on the case, with an external case number, a start, an optional end
 * and a comment. Five roles may read it, but only an administrator may modify or delete it, and it
 * accepts attachments.
 */
using System.ComponentModel.DataAnnotations;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain.CaseCards;

[CaseCardType(CaseCardType.Complaint)]
public class ComplaintCaseCard : CaseCard
{
    [StringLength(20)]
    public string? ExternalCaseFileNumber { get; set; }

    public DateTimeOffset ComplaintStart { get; set; }

    /// <summary>
    /// A null end marks a complaint with no recorded end, while the start is non-nullable and
    /// always holds a value.
    /// </summary>
    public DateTimeOffset? ComplaintEnd { get; set; }

    [StringLength(250)]
    public string? Comment { get; set; }

    public override string CaseCardHeader => EnumHelper.GetDisplayName(GetCaseCardType());

    public override bool IsAuthorizedToRead(CaseFileRole caseFileRole)
    {
        return (CaseFileRole.Administrator | CaseFileRole.Caseworker | CaseFileRole.LocalAssessor | CaseFileRole.InjuredParty | CaseFileRole.SuperVisor)
            .HasFlag(caseFileRole);
    }

    public override bool IsAuthorizedToModify(CaseFileRole caseFileRole)
    {
        return caseFileRole == CaseFileRole.Administrator;
    }

    public override bool IsAuthorizedToDelete(CaseFileRole caseFileRole)
    {
        return caseFileRole == CaseFileRole.Administrator;
    }

    public override bool AllowAttachments()
    {
        return true;
    }
}
