/*
 * Shared base for fee approval cards. It holds the approval flag, date, comment, amount and an
 * optional link to an accounting batch. It fixes permissions so that three roles may read and only
 * administrators may change or delete, and each subclass must supply the header.
 */
using System.ComponentModel.DataAnnotations;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain.CaseCards;

public abstract class FeeApprovalCaseCard : CaseCard
{
    public abstract override string CaseCardHeader { get; }

    public bool IsApproved { get; set; }

    public DateTimeOffset? ApprovalDate { get; set; }

    [StringLength(256)]
    public string? Comment { get; set; }

    public decimal Amount { get; set; }

    public Guid? BatchId { get; set; }
    /// <summary>
    /// The null-forgiving initializer leaves the navigation null unless it is loaded or assigned,
    /// and BatchId itself may be null.
    /// </summary>
    public AccountingBatch Batch { get; set; } = null!;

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
