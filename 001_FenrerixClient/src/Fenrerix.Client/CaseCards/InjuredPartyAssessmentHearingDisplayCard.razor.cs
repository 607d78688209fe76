/*
 * Sets up a display card for an injured-party assessment hearing. On initialization it looks in
 * the case file for an approval card linked to this card, records whether one exists and whether
 * it is approved, and chooses the delete prompt from that. Delete removes this card through the
 * injected CRUD API, identified by case file id and card id.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Fenrerix.Client.Commands;
using Fenrerix.Domain;
using Fenrerix.Domain.Core;
using Fenrerix.Models.CaseCards;

namespace Fenrerix.Client.CaseCards;

public partial class InjuredPartyAssessmentHearingDisplayCard : CaseCardComponent<InjuredPartyAssessmentHearingCaseCardModel>
{
    [Inject]
    private ICaseCardCrudApi<InjuredPartyAssessmentHearingCaseCardModel> _injuredPartyAssessmentHearingCrudApi { get; set; }

    public DelegateCommand EditCommand { get; } = new();

    bool _approvalExistsAndIsApproved;
    bool _approvalExists;

    string _deleteText;

    protected override async Task OnInitializedAsync()
    {
        // Both flags are set only when a matching approval card is found; otherwise they keep
        // their default false.
        if (CaseFile.InjuredPartyAssessmentHearingApprovalCaseCards
            .TrySingle(x => x.InjuredPartyAssessmentHearingCaseCardId == CaseCard.CaseCardId,
                out var approvalCaseCardModel))
        {
            _approvalExists = true;
            // A null IsApproved counts as not approved.
            _approvalExistsAndIsApproved = approvalCaseCardModel.IsApproved ?? false;
        }

        // The first text is used when a linked approval card exists, the second when none does.
        _deleteText = _approvalExists
            ? "Partshøringen kan ikke slettes, da der findes et tilknyttet svar."
            : "Vil du slette partshøringen?";

        await base.OnInitializedAsync();
    }

    async Task Delete(InjuredPartyAssessmentHearingCaseCardModel model)
    {
        await _injuredPartyAssessmentHearingCrudApi.DeleteAsync(CaseFile.CaseFileId, CaseCard.CaseCardId);
    }
}
