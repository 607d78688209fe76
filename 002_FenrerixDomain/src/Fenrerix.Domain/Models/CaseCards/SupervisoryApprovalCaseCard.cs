/*
 * Stores a supervisor's approval decision and optional comment; five roles may read it, only a
 * supervisor may modify it, no role may delete it, and it takes no attachments.
 */
using System.ComponentModel.DataAnnotations;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain
{
    [CaseCardType(CaseCardType.SupervisoryApproval)]
    public class SupervisoryApprovalCaseCard : CaseCard
    {
        /// <summary>
        /// A plain bool is never null, so [Required] is met in every case and an unset card reads
        /// as not approved.
        /// </summary>
        [Required]
        public bool IsApproved { get; set; }

        [StringLength(250)]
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
            return (CaseFileRole.Caseworker | CaseFileRole.Administrator | CaseFileRole.LocalAssessor | CaseFileRole.SuperVisor | CaseFileRole.InjuredParty).HasFlag(caseFileRole);
        }

        public override bool IsAuthorizedToModify(CaseFileRole caseFileRole)
        {
            return caseFileRole == CaseFileRole.SuperVisor;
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
