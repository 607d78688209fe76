using Fenrerix.Client.Services;
using Fenrerix.Client.Shared;
using Fenrerix.Domain;
using Fenrerix.Domain.Core;
using Fenrerix.Models.CaseCards;
using Microsoft.AspNetCore.Components;

namespace Fenrerix.Client.CaseCards
{
    public partial class FeeReviewCaseCardForm : CaseCardForm<FeeReviewCaseCardModel>
    {
        private readonly IList<ReviewCaseCardModel> _reviewOptions = new List<ReviewCaseCardModel>();
        
        [Inject]
        private IFeeRateService FeeRateService { get; set; }

        [CascadingParameter]
        public EditModal<FeeReviewCaseCardModel, FeeReviewCaseCardForm> EditModal { get; set; }

        public string ReviewPlaceholder => _reviewOptions.IsNullOrEmpty() ? "Ingen valgbare tilsyn" : "Vælg tilsyn";

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();

            if (Model == null || CaseFile == null)
                return;
            
            // Tilføj eksisterende review til optionsliste i delete mode
            if (Model.ReviewCaseCardId != null && EditMode == FormMode.Delete)
            {
                // The loop below skips reviews already linked to a fee review, this one included,
                // so in delete mode it is added here. Single throws if the case file lacks it.
                _reviewOptions.Add(CaseFile.ReviewCaseCards.Single(x => x.CaseCardId == Model.ReviewCaseCardId));
            }

            // Udfør tilgængelighedstjek for alle reviews, som er slut
            foreach (var card in CaseFile.ReviewCaseCards.Where(x => x.ReviewEnd != null && x.ReviewEnd < DateTimeOffset.Now))
            {
                if (CaseFile.FeeReviewCaseCards.All(x => x.ReviewCaseCardId != card.CaseCardId))
                    _reviewOptions.Add(card);
            }

            await CheckReviewDate();
        }

        /// <summary>
        /// Henter det tilknyttede tilsyn, tjekker om der findes en godtgørelsessats for tilsynets startdato,
        /// og sætter DisableSubmit herefter.
        /// </summary>
        private async Task CheckReviewDate()
        {
            // These early returns leave DisableSubmit at its previous value.
            if (Model == null || CaseFile == null)
                return;
            
            // Hvis der ikke er tilknyttet en review card til fee reviewen, skal metoden ikke kunne prøves.
            if (Model.ReviewCaseCardId == null)
                return;

            // Tjek om der er en fee for tilsynets startdato.
            if (!CaseFile.ReviewCaseCards.TrySingle(x => x.CaseCardId == Model.ReviewCaseCardId, out var review))
                return;

            // Assumes the selected review has a start date; the rate is looked up for that date.
            var exists = await FeeRateService.FeeRateExists(CaseFile.LossEventType, FeeRateType.Inspection,
                review.ReviewStart!.Value);
            
            if (!exists)
            {
                EditModal.DisableSubmit = true;
            }
            else
            {   
                EditModal.DisableSubmit = false;
            }

            // The modal is refreshed here because DisableSubmit is changed from outside it.
            EditModal.RefreshState();
        }
    }
}
