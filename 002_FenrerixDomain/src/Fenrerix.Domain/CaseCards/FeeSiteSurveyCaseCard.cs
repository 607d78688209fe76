/*
 * Case card for a site-survey fee, holding a comment and a stored amount. Administrators,
 * caseworkers and supervisors may read it, caseworkers alone may edit or delete it, and it accepts
 * attachments.
 */
using System.ComponentModel.DataAnnotations;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain.CaseCards;

[CaseCardType(CaseCardType.FeeSiteSurvey)]
public class FeeSiteSurveyCaseCard : CaseCard
{
    [StringLength(256)]
    public string? Comment { get; set; }

    /// <summary>
    /// Entered directly, unlike the local assessor approval's Amount, which is computed from hours
    /// and kilometres.
    /// </summary>
    public decimal Amount { get; set; }

    public override string CaseCardHeader => EnumHelper.GetDisplayName(GetCaseCardType());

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
