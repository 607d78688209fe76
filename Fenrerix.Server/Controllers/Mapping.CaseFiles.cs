/*
 * Flattens a case file into the row the case file list shows, reading each part from its case card
 * and leaving a part null when the case file has no such card.
 */
using Fenrerix.Domain;
using Fenrerix.Server.CaseFiles;
using Fenrerix.Shared;

namespace Fenrerix.Server.Controllers;

public static partial class Mapping
{
    /// <summary>
    /// DamageLocation becomes the row title, with an empty string when unset; ClaimsFiledDate is
    /// null without a lead insurance case card, and the loss event's date and title are read
    /// through CaseFileSearch.Safe.
    /// </summary>
    public static CaseFileListItemInfo ToListItem(this CaseFile caseFile) => new()
    {
        CaseFileNumber = caseFile.CaseFileNumber,
        CaseClosed = caseFile.CaseClosed,
        ListItemTitle = caseFile.DamageLocation ?? "",
        ClaimsFiledDate = caseFile.LeadInsuranceCaseCard?.ClaimsFiledDate,
        LossEvent = caseFile.LossEventCaseCard == null ? null : new CaseFileListItemInfo.LossEventItemInfo
        {
            // An undeclared loss event goes by the pseudo-id of its type, as in the loss-event filter, so the list shows it too.
            LossEventId = CaseFileSearch.LossEventKey(caseFile),
            LossEventType = caseFile.LossEventType,
            LossEventDate = CaseFileSearch.Safe(() => caseFile.LossEventCaseCard.LossEventDate),
            LossEventTitle = CaseFileSearch.Safe(() => caseFile.LossEventCaseCard.Title)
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
