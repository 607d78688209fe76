/*
 * Invites a representative by email and, once a user is known, links them to the case through
 * UserId and User. The status getter reports the invitation as expired whenever access has not
 * been granted and the token's expiry time has passed, working this out at read time without
 * changing the stored value. Administrators and caseworkers may modify and delete it; five roles
 * may read it.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain
{
    [CaseCardType(CaseCardType.Representative)]
    public class RepresentativeCaseCard : CaseCard
    {
        [StringLength(254)]
        public string Email { get; set; }

        public Guid? UserId { get; set; }
        public User User { get; set; }

        public string EmailInvitationToken { get; set; }
        /// <summary>
        /// Left unset this is default(DateTimeOffset), the earliest possible instant, so the status
        /// then reads TokenExpired unless it is AccessGranted.
        /// </summary>
        public DateTimeOffset EmailInvitationTokenExpiryTime { get; set; }

        private EmailInvitationStatusType _emailInvitationStatus;

        public EmailInvitationStatusType EmailInvitationStatus
        {

            get
            {
                // DateTimeOffset.Compare orders by UTC instant: expiry 10:00 with now 10:05 gives
                // a negative result and TokenExpired, while AccessGranted is returned as stored
                // whatever the expiry.
                if ((_emailInvitationStatus != EmailInvitationStatusType.AccessGranted) && (DateTimeOffset.Compare(EmailInvitationTokenExpiryTime, DateTimeOffset.Now) < 0))
                {
                    return EmailInvitationStatusType.TokenExpired;
                }
                else
                {
                    return _emailInvitationStatus;
                }
            }
            set
            {
                _emailInvitationStatus = value;
            }
        }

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
            return caseFileRole == CaseFileRole.Administrator || caseFileRole == CaseFileRole.Caseworker;
        }

        public override bool IsAuthorizedToDelete(CaseFileRole caseFileRole)
        {
            return caseFileRole == CaseFileRole.Administrator || caseFileRole == CaseFileRole.Caseworker;
        }

        public override bool AllowAttachments()
        {
            return false;
        }
    }
}
