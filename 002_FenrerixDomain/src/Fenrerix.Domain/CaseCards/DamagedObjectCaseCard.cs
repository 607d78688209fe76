/*
 * One damaged object in a case file, classed by damage type, with an expected assessment amount
 * that starts at zero; the header shows its title. The listed roles may read it through a flag
 * mask, and only an exact Caseworker role may modify or delete it.
 */
using System.ComponentModel.DataAnnotations;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain.CaseCards;

[CaseCardType(CaseCardType.DamagedObject)]
public class DamagedObjectCaseCard : CaseCard
{
    /// <summary>
    /// Null and empty titles fail validation, and the title feeds the header text.
    /// </summary>
    [Required(AllowEmptyStrings = false)]
    [StringLength(50)]
    public string Title { get; set; }

    [Required]
    public DamageType DamageType { get; set; }

    [StringLength(256)]
    public string Description { get; set; }
    public decimal ExpectedDamageAssessment { get; set; } = 0;

    public override string CaseCardHeader => $"Skade vedrørende: {Title}";

    public override bool IsAuthorizedToRead(CaseFileRole caseFileRole)
    {
        return (CaseFileRole.Administrator |
                CaseFileRole.Caseworker |
                CaseFileRole.LocalAssessor |
                CaseFileRole.InjuredParty |
                CaseFileRole.Caseworker).HasFlag(caseFileRole);
    }

    public override bool IsAuthorizedToModify(CaseFileRole caseFileRole)
    {
        return caseFileRole == CaseFileRole.Caseworker;
    }

    public override bool IsAuthorizedToDelete(CaseFileRole caseFileRole)
    {
        return caseFileRole == CaseFileRole.Caseworker;
    }

    /// <summary>
    /// Of the case cards defined here, this is the one that accepts attachments.
    /// </summary>
    public override bool AllowAttachments() => true;

}
