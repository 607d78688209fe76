/*
 * Case card recording the decision on a dispensation request card, which it references by id. Its
 * header appends the request's title. Administrators, caseworkers and supervisors may read it, and
 * only an administrator may change or delete it.
 */
using System.ComponentModel.DataAnnotations;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain.CaseCards;

[CaseCardType(CaseCardType.DispensationApproval)]
public class DispensationApprovalCaseCard : CaseCard
{
    /// <summary>
    /// Nullable yet Required, so validation rejects a card with no request id.
    /// </summary>
    [Required]
    public Guid? RequestCaseCardId { get; set; }

    [Required]
    public bool IsApproved { get; set; }

    [StringLength(256)]
    public string? Comment { get; set; }

    /// <summary>
    /// Null when no request card matches, which leaves the header ending in ": ".
    /// </summary>
    public string? Title => CaseFile.DispensationRequestCaseCards
        .SingleOrDefault(x => x.CaseCardId == RequestCaseCardId)
        ?.Title;

    public override string CaseCardHeader => EnumHelper.GetDisplayName(GetCaseCardType()) + ": " + Title;

    public override bool IsAuthorizedToRead(CaseFileRole caseFileRole)
    {
        return (CaseFileRole.Administrator | CaseFileRole.Caseworker | CaseFileRole.SuperVisor)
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
        return false;
    }
}
