/*
 * Records when an inspection is scheduled; the five listed roles can read it, only a local
 * assessor may change or delete it, and it accepts no attachments.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain
{
    [CaseCardType(CaseCardType.InspectionAppointment)]
    public class InspectionAppointmentCaseCard: CaseCard
    {
        /// <summary>
        /// Nullable so an unset time stays null and [Required] rejects it; a plain DateTimeOffset
        /// would hold a default value and pass.
        /// </summary>
        [Required]
        public DateTimeOffset? InspectionDateTime { get; set; }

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
            return caseFileRole == CaseFileRole.LocalAssessor;
        }

        public override bool IsAuthorizedToDelete(CaseFileRole caseFileRole)
        {
            return caseFileRole == CaseFileRole.LocalAssessor;
        }

        public override bool AllowAttachments()
        {
            return false;
        }
    }
}
