/*
 * Case card recording a local assessor's fee claim for one damage assessment. It holds the
 * assessor's user id, hours spent, optional kilometres and expenses, and the assessment date.
 * Three roles may read it, caseworkers may edit or delete it, and attachments are allowed.
 */
using System.ComponentModel.DataAnnotations;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain.CaseCards;

[CaseCardType(CaseCardType.FeeLocalAssessor)]
public class FeeLocalAssessorCaseCard : CaseCard
{
    public Guid LocalAssessorUserId { get; set; }

    public Guid DamageAssessmentCaseCardId { get; set; }

    public decimal HoursSpent { get; set; }
    /// <summary>
    /// Kilometres and expenses are nullable here but non-nullable on the approval card, so copying
    /// them across requires a fallback value.
    /// </summary>
    public decimal? KilometersDriven { get; set; }
    public decimal? Expenses { get; set; }
    public DateTimeOffset AssessmentDate { get; set; }

    [StringLength(256)]
    public string? Comment { get; set; }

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
