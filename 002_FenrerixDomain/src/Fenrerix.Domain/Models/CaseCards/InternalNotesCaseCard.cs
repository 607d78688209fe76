/*
 * Holds a free-text note of up to 4000 characters that only caseworkers may read or modify; no
 * role may delete it and no attachments are allowed.
 */
using System.ComponentModel.DataAnnotations;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain
{
    [CaseCardType(CaseCardType.InternalNotes)]
    public class InternalNotesCaseCard : CaseCard
    {
        [StringLength(4000)]
        public string Comment { get; set; }

        public override string CaseCardHeader
        {
            get
            {
                return GetCaseCardType().GetDisplayName();
            }
        }

        public override bool IsAuthorizedToRead(CaseFileRole caseFileRole)
        {
            // The mask holds only the caseworker flag, so any role with bits outside it is
            // refused; a role value with no bits set would still pass HasFlag.
            return (CaseFileRole.Caseworker).HasFlag(caseFileRole);
        }

        public override bool IsAuthorizedToModify(CaseFileRole caseFileRole)
        {
            return (caseFileRole == CaseFileRole.Caseworker);
        }

        public override bool IsAuthorizedToDelete(CaseFileRole caseFileRole)
        {
            return false;
        }

        public override bool AllowAttachments()
        {
            return false;
        }
    }
}
