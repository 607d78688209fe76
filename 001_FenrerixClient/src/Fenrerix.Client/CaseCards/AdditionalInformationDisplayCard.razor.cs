/*
 * Shows an additional-information card and deletes it through the injected CRUD API. If the card
 * refers to a damaged-object card, it looks that card up in the case file to get a title and a
 * link.
 */
using Microsoft.AspNetCore.Components;
using Fenrerix.Client.Commands;
using Fenrerix.Models.CaseCards;

namespace Fenrerix.Client.CaseCards;

public partial class AdditionalInformationDisplayCard : CaseCardComponent<AdditionalInformationCaseCardModel>
{
    [Inject]
    private ICaseCardCrudApi<AdditionalInformationCaseCardModel> CaseCardCrudApi { get; set; }

    public DelegateCommand EditCommand { get; } = new DelegateCommand();
    private string ObjectTitle { get; set; }
    private string ObjectLink { get; set; }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();

        if (CaseCard.DamagedObjectCaseCardId.HasValue)
        {
            // Single throws unless exactly one damaged-object card in the case file has the
            // referenced id.
            ObjectTitle = CaseFile.DamagedObjectCaseCards.Single(x => CaseCard.DamagedObjectCaseCardId == x.CaseCardId).Title;
            // The link combines the case file number with the referenced card's id.
            ObjectLink = $"/sager/{CaseFile.CaseFileNumber}/anmeldelse/{CaseCard.DamagedObjectCaseCardId.ToString()}";
        }        
    }

    private async Task Delete(AdditionalInformationCaseCardModel model)
    {
        await CaseCardCrudApi.DeleteAsync(CaseFile.CaseFileId, CaseCard.CaseCardId);
    }
}
