/*
 * Shows a local assessor case card with the assessor's user details and the lead insurer's company
 * details. Both lifecycle hooks call one helper that caches the two ids and calls each service
 * only when its id has changed. The user id comes from the card itself, while the company id comes
 * from the case file's lead insurance card, so either can trigger a reload independently.
 */
using Microsoft.AspNetCore.Components;
using Fenrerix.Client.Commands;
using Fenrerix.Client.Services;
using Fenrerix.Models.CaseCards;
using Fenrerix.Shared;

namespace Fenrerix.Client.CaseCards
{
    public partial class LocalAssessorDisplayCard : CaseCardComponent<LocalAssessorCaseCardModel>
    {
        [Inject] private IUserService _userService { get; set; } = null!;

        [Inject] private IInsuranceCompanyService _insuranceCompanyService { get; set; } = null!;

        [Inject] private ICaseCardCrudApi<LocalAssessorCaseCardModel> _localAssessorCrudApi { get; set; } = null!;

        private InsuranceCompanyInfo _insuranceCompany = null!;
        private Guid? _insuranceCompanyId;
        private UserInfo _localAssessor = null!;
        private Guid? _localAssessorId;

        public DelegateCommand EditCommand { get; } = new DelegateCommand();

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            await GetOrUpdateLocalAssessor();
        }

        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
            await GetOrUpdateLocalAssessor();
        }

        private async Task GetOrUpdateLocalAssessor()
        {
            // Requires the card to have a user id; a null id throws here before any fetch.
            var newId = CaseCard.UserId!.Value;

            if (_localAssessorId != newId)
            {
                _localAssessorId = newId;

                _localAssessor = await _userService.GetUserInfoAsync(_localAssessorId.Value);
            }

            // The insurer is taken from the case file, not this card, and the lead insurance card
            // and its company id must both be set.
            var newInsuranceCompanyId = CaseFile.LeadInsuranceCaseCard!.InsuranceCompanyId!.Value;

            if (_insuranceCompanyId != newInsuranceCompanyId)
            {
                _insuranceCompanyId = newInsuranceCompanyId;

                _insuranceCompany = await _insuranceCompanyService.GetInsuranceCompanyInfo(_insuranceCompanyId.Value);
            }
        }

        /// <summary>
        /// The API identifies the card by the case file id and this component's card id; the model
        /// argument is not used.
        /// </summary>
        private async Task Delete(LocalAssessorCaseCardModel model)
        {
            await _localAssessorCrudApi.DeleteAsync(CaseFile.CaseFileId, CaseCard.CaseCardId);
        }
    }
}
