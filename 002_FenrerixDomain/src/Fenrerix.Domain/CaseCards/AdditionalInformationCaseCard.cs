/*
 * Case card holding a short titled note and comment, optionally tied to another card by
 * DamagedObjectCaseCardId. Its header is the display name of its card type. Five roles may read
 * it, only a caseworker may edit or delete it, and it accepts attachments.
 */
using System.ComponentModel.DataAnnotations;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain.CaseCards;

[CaseCardType(CaseCardType.AdditionalInformation)]
public class AdditionalInformationCaseCard : CaseCard
{
    public override string CaseCardHeader => EnumHelper.GetDisplayName(GetCaseCardType());

    [StringLength(50)]
    public string? Title { get; set; }

    [StringLength(256)]
    public string? Comment { get; set; }

    public Guid? DamagedObjectCaseCardId { get; set; } = null;

    public override bool IsAuthorizedToRead(CaseFileRole caseFileRole)
    {
        // HasFlag on the OR-ed mask is true when every bit of the given role lies inside the mask,
        // so a role carrying any other bit fails.
        return (CaseFileRole.Administrator | CaseFileRole.Caseworker | CaseFileRole.LocalAssessor | CaseFileRole.InjuredParty | CaseFileRole.SuperVisor)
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
