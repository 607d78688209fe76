/*
 * Shows a fee review approval card and controls whether it can be deleted. Each time parameters
 * are set, it loads the linked fee review card through one injected CRUD API. Once
 * SubmittedForPaymentAt has a value, it disables deletion and swaps the warning text. The other
 * API deletes the approval card itself.
 */
using Fenrerix.Client.Commands;
using Fenrerix.Client.Shared;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;
using Microsoft.AspNetCore.Components;

namespace Fenrerix.Client.CaseCards
{
    public partial class FeeReviewApprovalDisplayCard : CaseCardComponent<FeeReviewApprovalCaseCardModel>
    {
        [Inject]
        private ICaseCardCrudApi<FeeReviewCaseCardModel> FeeReviewCaseCardCrudApi { get; set; }

        [Inject]
        private ICaseCardCrudApi<FeeReviewApprovalCaseCardModel> CaseCardCrudApi { get; set; }

        public DelegateCommand EditCommand { get; } = new();

        private bool _disableDelete;
        private string _deleteWarningText;
        
        private FeeReviewCaseCardModel _feeReviewCaseCardModel;

        protected override async Task OnParametersSetAsync()
        {
            // FeeReviewCaseCardId must be set, because reading Value on a null nullable throws
            // InvalidOperationException.
            _feeReviewCaseCardModel = await FeeReviewCaseCardCrudApi.GetAsync(CaseFile.CaseFileId, CaseCard.FeeReviewCaseCardId.Value);

            // The defaults are reset on every parameter change so that a reused component does not
            // keep an earlier card's disabled state.
            _disableDelete = false;
            _deleteWarningText = "Hvis du sletter denne godkendelse, bliver godtgørelsen ikke sendt til udbetaling.";

            if (CaseCard.SubmittedForPaymentAt.HasValue)
            {
                _disableDelete = true;
                _deleteWarningText = "Denne godkendelse af godtgørelsesanmodningen kan ikke slettes, da den er sendt til udbetaling.";
            }
            
            base.OnParametersSet();
        }

        private string IsApprovedString
        {
            get
            {
                // The nullable flag maps three ways: null gives the pending text, false the
                // rejected text, and true falls through to the approved text.
                if (CaseCard.IsApproved == null)
                    return "Afventer godkendelse";

                if (CaseCard.IsApproved == false)
                    return "Afvist";
                
                return "Godkendt";
            }
        }

        private async Task Delete(FeeReviewApprovalCaseCardModel model)
        {
            await CaseCardCrudApi.DeleteAsync(CaseFile.CaseFileId, CaseCard.CaseCardId);
        }
    }
}
