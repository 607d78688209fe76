/*
 * Case card holding a status and a start time, with the Bbr display name as its header. It refuses
 * attachments, and every authorization check returns false, so no role may read, modify or delete
 * it.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain;

[CaseCardType(CaseCardType.Bbr)]
public class BbrCaseCard : CaseCard
{
    [Required] public BbrStatusEnum Status { get; set; }

    [Required] public DateTimeOffset StartedTime { get; set; }

    public override string CaseCardHeader => CaseCardType.Bbr.GetDisplayName();

    public override bool AllowAttachments() => false;
    public override bool IsAuthorizedToRead(CaseFileRole caseFileRole) => false;
    public override bool IsAuthorizedToModify(CaseFileRole caseFileRole) => false;
    public override bool IsAuthorizedToDelete(CaseFileRole caseFileRole) => false;
}
