/*
 * Links a user to a case file as caseworker, with an association date. The listed roles may read
 * it through a flag mask, only an exact Caseworker role may modify or delete it, and it refuses
 * attachments.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain.CaseCards;

[CaseCardType(CaseCardType.Caseworker)]
public class CaseworkerCaseCard : CaseCard
{
    public Guid UserId { get; set; }
    public User User { get; set; }

    /// <summary>
    /// Required on a nullable type makes validation reject null even though the property can hold
    /// it.
    /// </summary>
    [Required]
    public DateTimeOffset? AssociationDate { get; set; }

    public override string CaseCardHeader => CaseCardType.Caseworker.GetDisplayName();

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

    public override bool AllowAttachments() => false;
}
