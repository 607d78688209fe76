/*
 * Records a review period and a short comment that only a supervisor may modify or delete;
 * attachments are allowed, and local assessors are left out of the read mask, unlike most other
 * cards.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain
{
    [CaseCardType(CaseCardType.Review)]
    public class ReviewCaseCard : CaseCard
    {
        /// <summary>
        /// Neither bound is required, so either may be null.
        /// </summary>
        public DateTimeOffset? ReviewStart { get; set; }

        public DateTimeOffset? ReviewEnd { get; set; }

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
            // The mask omits LocalAssessor, so HasFlag returns false for that role.
            return (CaseFileRole.Administrator | CaseFileRole.Caseworker | CaseFileRole.SuperVisor | CaseFileRole.InjuredParty).HasFlag(caseFileRole);
        }

        public override bool IsAuthorizedToModify(CaseFileRole caseFileRole)
        {
            return caseFileRole == CaseFileRole.SuperVisor;
        }

        public override bool IsAuthorizedToDelete(CaseFileRole caseFileRole)
        {
            return caseFileRole == CaseFileRole.SuperVisor;
        }


        public override bool AllowAttachments()
        {
            return true;
        }
    }
}
