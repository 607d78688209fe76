/*
 * Form for the lead insurance case card that loads its insurance company list once at
 * initialization. The AllowAllCompanies parameter chooses between two company sources on the
 * injected insurance company service.
 */
using Microsoft.AspNetCore.Components;
using Fenrerix.Client.Services;
using Fenrerix.Models.CaseCards;
using Fenrerix.Shared;

namespace Fenrerix.Client.CaseCards
{
    public partial class LeadInsuranceCaseCardForm
        : CaseCardForm<LeadInsuranceCaseCardModel>
    {
        /// <summary>
        /// Stays null until OnInitializedAsync has finished loading the list.
        /// </summary>
        private IList<InsuranceCompanyInfo>? _insuranceCompanies;

        [Inject] private IInsuranceCompanyService InsuranceCompanyService { get; set; } = null!;

        [Parameter] public bool AllowAllCompanies { get; set; }

        [Parameter] public bool IsClaimsFiledDateReadOnly { get; set; }

        protected override async Task OnInitializedAsync()
        {
            // Base initialization is awaited before the company lookup starts.
            await base.OnInitializedAsync();

            // Get insurance companies.
            if (AllowAllCompanies)
            {
                // With AllowAllCompanies set, the list comes from GetActiveAsInfo.
                _insuranceCompanies =
                    await InsuranceCompanyService.GetActiveAsInfo();
            }
            else
            {
                // Otherwise the list comes from CaseWorkerCanFileClaimForCompanies.
                _insuranceCompanies =
                    await InsuranceCompanyService
                          .CaseWorkerCanFileClaimForCompanies();
            }
        }

        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
        }
    }
}
