/*
 * Address where the damage occurred, with an optional access address id and municipality details.
 * The listed roles may read it, and only an exact Caseworker role may modify it. No role may
 * delete it, and it refuses attachments.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain.CaseCards;

[CaseCardType(CaseCardType.DamageLocation)]
public class DamageLocationCaseCard : CaseCard
{
    public Guid? AccessAddressId { get; set; }
    [Required, StringLength(50)]
    public string Address { get; set; }
    [Required, StringLength(25)]
    public string City { get; set; }
    /// <summary>
    /// Required, and the whole value must be four digits; unlike the other address fields it has no
    /// StringLength cap.
    /// </summary>
    [Required, RegularExpression(@"\d{4}")]
    public string PostalCode { get; set; }
    [StringLength(40)]
    public string MunicipalityName { get; set; }
    /// <summary>
    /// Optional; when present it must be exactly four digits.
    /// </summary>
    [StringLength(4), RegularExpression(@"\d{4}")]
    public string MunicipalityCode { get; set; }
    [Required, StringLength(60)]
    public string Country { get; set; }

    public override string CaseCardHeader => CaseCardType.DamageLocation.GetDisplayName();

    public override bool IsAuthorizedToRead(CaseFileRole caseFileRole)
    {
        // A role passes when all its bits lie in this combined mask, which includes roles that
        // combine several listed flags.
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

    public override bool IsAuthorizedToDelete(CaseFileRole caseFileRole) => false;

    public override bool AllowAttachments() => false;
}
