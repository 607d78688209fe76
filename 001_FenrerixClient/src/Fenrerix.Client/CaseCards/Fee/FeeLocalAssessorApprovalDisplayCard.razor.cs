/*
 * Backs a card showing an approval of a local-assessor fee request. Initialization finds the
 * linked fee card in the case file, builds calculation details from the approval, and decides
 * whether deletion is allowed. Details are rebuilt on each parameter change, and deletion calls
 * the injected case-card API.
 */
using Microsoft.AspNetCore.Components;
using Fenrerix.Client.Commands;
using Fenrerix.Client.Services;
using Fenrerix.Models.CaseCards;

namespace Fenrerix.Client.CaseCards;

public partial class FeeLocalAssessorApprovalDisplayCard
{
    private bool _disableDelete;
    private string _deleteWarningText;
    
    public DelegateCommand EditCommand { get; } = new();

    private FeeLocalAssessorCaseCardModel _feeLocalAssessorCaseCardModel;
    private LocalAssessorFeeCalculationDetails _feeCalculationDetails;

    [Inject]
    private ICaseCardCrudApi<FeeLocalAssessorApprovalCaseCardModel> CaseCardCrudApi { get; set; }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
        // FirstOrDefault leaves the model null when no fee card in the case file has the
        // referenced id.
        _feeLocalAssessorCaseCardModel =
            CaseFile.FeeLocalAssessorCaseCards.FirstOrDefault(x =>
                x.CaseCardId == CaseCard.FeeLocalAssessorCaseCardId);
        _feeCalculationDetails =
            LocalAssessorFeeCalculationDetails.CreateFromFeeLocalAssessorApprovalModel(CaseCard);

        _disableDelete = false;
        _deleteWarningText = "Hvis du sletter denne godkendelse, bliver godtgørelsen ikke sendt til udbetaling.";
        // Once a payment submission time exists, delete is disabled and the warning text switches
        // to the explanation.
        if (CaseCard.SubmittedForPaymentAt != null)
        {
            _disableDelete = true;
            _deleteWarningText =
                "Denne godkendelse af godtgørelsesanmodningen kan ikke slettes, da den er sendt til udbetaling.";
        }
    }

    protected override Task OnParametersSetAsync()
    {
        // Rebuilt here so a changed CaseCard parameter is reflected without re-running
        // initialization.
        _feeCalculationDetails =
            LocalAssessorFeeCalculationDetails.CreateFromFeeLocalAssessorApprovalModel(CaseCard);
        return base.OnParametersSetAsync();
    }

    private async Task Delete(FeeLocalAssessorApprovalCaseCardModel model)
    {
        await CaseCardCrudApi.DeleteAsync(CaseFile.CaseFileId, CaseCard.CaseCardId);
    }

    /// <summary>
    /// Nullable flag gives three labels: null pending, false rejected, true approved.
    /// </summary>
    private string IsApprovedString => CaseCard.IsApproved switch
    {
        null => "Afventer godkendelse",
        false => "Afvist",
        true => "Godkendt",
    };
}
