/*
 * Code-behind for the caseworker assessment approval display card. It exposes an edit command,
 * deletes the card through the approval CRUD API and labels whether it is approved.
 */
using Microsoft.AspNetCore.Components;
using Fenrerix.Client.Commands;
using Fenrerix.Client.Shared.CaseFile;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;

namespace Fenrerix.Client.CaseCards;

public partial class CaseWorkerAssessmentApprovalDisplayCard
{
    [Inject]
    private ICaseCardCrudApi<CaseWorkerAssessmentApprovalCaseCardModel> _caseWorkerAssessmentApprovalCrudApi { get; set; } = null!;

    public DelegateCommand EditCommand { get; } = new();

    protected override async Task OnParametersSetAsync()
    {
        await base.OnParametersSetAsync();
    }

    private async Task Delete(CaseWorkerAssessmentApprovalCaseCardModel model)
    {
        // The deleted id comes from the displayed CaseCard, not from the model argument.
        await _caseWorkerAssessmentApprovalCrudApi.DeleteAsync(CaseFile.CaseFileId, CaseCard.CaseCardId);
    }

    private string IsApprovedString
    {
        get
        {
            // Any value other than true, including null, reads as not approved.
            if (CaseCard.IsApproved != true)
            {
                return "Ikke godkendt";
            }

            return "Godkendt";
        }
    }
}
