/*
 * A modal listing the historic versions of one case card: on initialization it loads the entries
 * for CaseCardId within CaseFileId from the case file service, and it titles itself with the card
 * description.
 */
using Blazored.Modal;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Fenrerix.Client.Services;
using Fenrerix.Models.CaseCards;

namespace Fenrerix.Client.Shared.Timeline
{
    public partial class TimelineModal
    {
        [Parameter, EditorRequired] public Guid CaseCardId { get; set; }

        [Parameter, EditorRequired] public Guid CaseFileId { get; set; }

        [Parameter, EditorRequired] public string Description { get; set; }

        protected override async Task OnInitializedAsync()
        {
            // TimelineEntries stays null until this load finishes, so the first render sees no
            // list.
            TimelineEntries = (await CaseFileService.GetHistoricCaseCardsByCaseCardIdAsync(CaseFileId, CaseCardId))
                .ToList();
        }

        private List<TimelineEntryModel> TimelineEntries { get; set; }

        [CascadingParameter] public BlazoredModalInstance ModalInstance { get; set; }

        private string Title => "Historik for " + Description;

        [Inject] private ICaseFileService CaseFileService { get; set; }

        private async Task CloseModalAsync()
        {
            await ModalInstance.CloseAsync(ModalResult.Cancel());
        }

    }
}
