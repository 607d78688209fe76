/*
 * Shows a dispensation request case card in Blazor. On initialization it finds the case file's
 * approval linked to this request. From that it sets two approval flags and chooses the delete
 * confirmation text. Delete removes the card through the injected CRUD API, using the case file
 * and card ids.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Client.CaseCards;
using Fenrerix.Client.Commands;
using Fenrerix.Client.Shared;
using Fenrerix.Models.CaseCards;
using System.Net.Http.Json;

namespace Fenrerix.Client.CaseCards;

public partial class DispensationRequestDisplayCard : CaseCardComponent<DispensationRequestCaseCardModel>
{
    [Inject] private ICaseCardCrudApi<DispensationRequestCaseCardModel> CaseCardCrudApi { get; set; }
    public DelegateCommand EditCommand { get; } = new DelegateCommand();

    private bool _approvalExistsAndIsApproved;
    private bool _approvalExists;
    private string _deleteText;

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();

        // SingleOrDefault returns null when no approval references this request and throws if more
        // than one does.
        DispensationApprovalCaseCardModel approval =
            CaseFile.DispensationApprovals.SingleOrDefault(x => x.RequestCaseCardId == CaseCard.CaseCardId);

        _approvalExists = approval is not null;
        // The && skips the lookup when there is no approval, and a null IsApproved counts as not
        // approved.
        _approvalExistsAndIsApproved = _approvalExists && approval.IsApproved.GetValueOrDefault();

        _deleteText = _approvalExists ? $"Anmodningen om dispensation kan ikke slettes, da der findes en tilknyttet godkendelse."
                                     : $"Vil du slette anmodningen om dispensation?";
    }

    private async Task Delete(DispensationRequestCaseCardModel model)
    {
        await CaseCardCrudApi.DeleteAsync(CaseFile.CaseFileId, CaseCard.CaseCardId);
    }
}
