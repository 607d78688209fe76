/*
 * Ties a case to its lead insurer by company id and navigation property, together with the policy
 * number, free-form notes and the date the claim was filed. Five roles may read it, only a
 * caseworker may modify it, and it can be neither deleted nor given attachments.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain
{
    [CaseCardType(CaseCardType.LeadInsurance)]
    public class LeadInsuranceCaseCard: CaseCard
    {
        /// <summary>
        /// A non-nullable Guid, so the link always holds a value, the empty Guid when never set.
        /// </summary>
        public Guid InsuranceCompanyId { get; set; }

        public InsuranceCompany InsuranceCompany { get; set; }

        [Required]
        [StringLength(30)]
        public string InsurancePolicyNumber { get; set; }

        public string Notes { get; set; }

        [Required]
        public DateTimeOffset? ClaimsFiledDate { get; set; }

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
            return caseFileRole == CaseFileRole.Caseworker;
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
