/*
 * Associates a user as local assessor on a case from a given date; the five listed roles may read
 * it, only a caseworker may modify or delete it, and no attachments are allowed.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain
{
    [CaseCardType(CaseCardType.LocalAssessor)]
    public class LocalAssessorCaseCard: CaseCard
    {
        public Guid UserId { get; set; }

        public User User { get; set; }

        /// <summary>
        /// Nullable under [Required] so a missing date fails validation instead of defaulting.
        /// </summary>
        [Required]
        public DateTimeOffset? AssociationDate { get; set; }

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
            // Equality rather than HasFlag, so a role value combining caseworker with another flag
            // is refused.
            return caseFileRole == CaseFileRole.Caseworker;
        }

        public override bool IsAuthorizedToDelete(CaseFileRole caseFileRole)
        {
            return caseFileRole == CaseFileRole.Caseworker;
        }

        public override bool AllowAttachments()
        {
            return false;
        }
    }
}
