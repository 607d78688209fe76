/*
 * Base for all case cards. Each subclass supplies its header, its per-role read, modify and delete
 * checks, and whether it allows attachments. The card type is read from the CaseCardType attribute
 * on the runtime subclass. OnDelete is an overridable hook that does nothing by default.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain;

public abstract class CaseCard : ILastChanged
{
    /// <summary>
    /// A fresh id is generated for each new instance unless one is assigned.
    /// </summary>
    public Guid CaseCardId { get; set; } = Guid.NewGuid();
    public Guid CaseFileId { get; set; }
    public CaseFile CaseFile { get; set; }
    public abstract string CaseCardHeader { get; }
    public abstract bool IsAuthorizedToRead(CaseFileRole caseFileRole);
    public abstract bool IsAuthorizedToModify(CaseFileRole caseFileRole);
    public abstract bool IsAuthorizedToDelete(CaseFileRole caseFileRole);
    public abstract bool AllowAttachments();

    public Guid UserTransactionId { get; set; }
    public UserTransaction LastChangeTransaction { get; set; }

    public virtual Task OnDelete() => Task.CompletedTask;

    public CaseCardType GetCaseCardType()
    {
        return CaseCardExtensions.GetCaseCardTypeFromType(GetType());
    }
}
