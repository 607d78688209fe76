/*
 * Shows a lead insurance case card together with its insurance company's details. Both first
 * initialization and every parameter update call one helper, which keeps the last loaded company
 * id and calls the company service only when the card's id differs, so re-renders with the same
 * card cost no request.
 */
using Microsoft.AspNetCore.Components;
using Fenrerix.Client.Commands;
using Fenrerix.Client.Services;
using Fenrerix.Models.CaseCards;
using Fenrerix.Shared;

namespace Fenrerix.Client.CaseCards
{
    public partial class LeadInsuranceDisplayCard : CaseCardComponent<LeadInsuranceCaseCardModel>
    {
        [Inject] private ICaseCardCrudApi<LeadInsuranceCaseCardModel> CaseCardCrudApi { get; set; } = null!;

        [Inject] private IInsuranceCompanyService InsuranceCompanyService { get; set; } = null!;

        private InsuranceCompanyInfo _insuranceCompany = null!;
        private Guid? _insuranceCompanyId;

        public DelegateCommand EditCommand { get; } = new DelegateCommand();

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            await GetOrUpdateInsuranceCompany();
        }

        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
            await GetOrUpdateInsuranceCompany();
        }

        private async Task GetOrUpdateInsuranceCompany()
        {
            // When the card's id is null on the first pass, both sides are null and nothing is
            // loaded.
            if (_insuranceCompanyId != CaseCard.InsuranceCompanyId)
            {
                _insuranceCompanyId = CaseCard.InsuranceCompanyId;

                _insuranceCompany = await InsuranceCompanyService.GetInsuranceCompanyInfo(_insuranceCompanyId.Value);
            }
        }
    }
}
