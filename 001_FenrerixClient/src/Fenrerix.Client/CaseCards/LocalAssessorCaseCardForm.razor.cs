/*
 * Prepares the form for adding or editing a local assessor card on a case file. Before the base
 * form initializes, it resets or keeps the chosen user, defaults the association date, and builds
 * the selectable assessors from those the insurer offers for the case's loss event type.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.IdentityModel.Tokens;
using Fenrerix.Client.CaseCards;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared;
using Fenrerix.Models.CaseCards;
using Fenrerix.Shared;

namespace Fenrerix.Client.CaseCards
{
    public partial class LocalAssessorCaseCardForm : CaseCardForm<LocalAssessorCaseCardModel>
    {
        [Inject] private IInsuranceCompanyService InsuranceCompanyService { get; set; } = null!;

        [Inject] private ICaseCardCrudApi<LocalAssessorCaseCardModel> _localAssessorCaseCardCrudApi { get; set; } = null!;

        private IList<UserInfo> _localAssessorOptions = null!;

        /// <summary>
        /// If Model was null during initialization the list stays null, which is treated the same
        /// as an empty list here.
        /// </summary>
        public string Placeholder => !_localAssessorOptions.IsNullOrEmpty() ? "Vælg taksator" : "Ingen mulige taksatorer";

        protected override async Task OnInitializedAsync()
        {
            if (Model is not null)
            {
                // A new card starts with no assessor picked, whatever the model held before.
                if (EditMode == FormMode.AddNew)
                {
                    Model.UserId = default;
                }

                Model.AssociationDate ??= DateTimeOffset.Now;

                var localAssessorInfos = await InsuranceCompanyService.GetLocalAssessorsByLossEventType(
                    CaseFile.InsuranceCompanyId,
                    CaseFile.LossEventType);

                // Assessors already attached to the case file through another card are left out,
                // so one assessor is not added twice.
                var xx = localAssessorInfos
                    .Where(x => CaseFile.LocalAssessorCaseCards.All(y => y.UserId != x.UserId))
                    .ToList();

                _localAssessorOptions = xx;

                // When editing, the card's own assessor was filtered out above because its card is
                // on the case file, so it is added back; Single throws unless that user appears
                // exactly once in the service's list.
                if (Model.UserId.HasValue)
                {
                    _localAssessorOptions.Add(localAssessorInfos
                        .Single(x => x.UserId == Model.UserId));
                }
            }

            await base.OnInitializedAsync();
        }
    }
}
