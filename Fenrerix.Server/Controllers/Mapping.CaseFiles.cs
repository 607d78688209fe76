using Fenrerix.Domain;
using Fenrerix.Shared;

namespace Fenrerix.Server.Controllers;

public static partial class Mapping
{
    public static CaseFileListItemInfo ToListItem(this CaseFile caseFile) => new()
    {
        CaseFileNumber = caseFile.CaseFileNumber,
        CaseClosed = caseFile.CaseClosed,
        ListItemTitle = caseFile.DamageLocation ?? "",
        ClaimsFiledDate = caseFile.LeadInsuranceCaseCard?.ClaimsFiledDate,
        LossEvent = caseFile.LossEventCaseCard == null ? null : new CaseFileListItemInfo.LossEventItemInfo
        {
            LossEventId = caseFile.LossEventCaseCard.LossEventId,
            LossEventType = caseFile.LossEventType,
            LossEventDate = caseFile.LossEventCaseCard.LossEventDate,
            LossEventTitle = caseFile.LossEventCaseCard.Title
        },
        InjuredParty = caseFile.InjuredPartyCaseCard == null ? null : new CaseFileListItemInfo.InjuredPartyItemInfo
        {
            Name = caseFile.InjuredPartyCaseCard.Name,
            Cpr = caseFile.InjuredPartyCaseCard.Cpr,
            Cvr = caseFile.InjuredPartyCaseCard.Cvr,
            PhoneNumber = caseFile.InjuredPartyCaseCard.PhoneNumber,
            Email = caseFile.InjuredPartyCaseCard.Email
        }
    };
}
