/*
 * Edits a case completion card inside a cascading edit modal. Initialization sets the modal's
 * footer notice, binds the modal's preview action to ShowPreview and refreshes the modal. It then
 * limits the status choices: adding offers only Under_Handling, while editing also offers Closed.
 * ShowPreview asks the letter service for a preview letter built from the current model and opens
 * it in a new tab.
 */
using Microsoft.AspNetCore.Components;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared;
using Fenrerix.Domain.Core;
using Fenrerix.Models.CaseCards;
using Microsoft.JSInterop;

namespace Fenrerix.Client.CaseCards
{
    public partial class CaseCompletionCaseCardForm : CaseCardForm<CaseCompletionCaseCardModel>
    {
        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        [Inject]
        private ILetterService LetterService { get; set; }
        
        [CascadingParameter]
        public EditModal<CaseCompletionCaseCardModel, CaseCompletionCaseCardForm> EditModal { get; set; }

        private IList<CaseStatusEnum> _options;

        protected override async Task OnInitializedAsync()
        {
            EditModal.FooterText = "Når status ændres, vil et nyt brev til skadelidte blive gemt under \"Breve\".";
            EditModal.ShowPreview = EventCallback.Factory.Create(this, ShowPreview);
            EditModal.RefreshState();

            if (EditMode == FormMode.AddNew)
            {
                _options = new List<CaseStatusEnum> { CaseStatusEnum.Under_Handling };
            }
            else
            {
                _options = new List<CaseStatusEnum> { CaseStatusEnum.Under_Handling, CaseStatusEnum.Closed };
            }
        }

        private async Task ShowPreview()
        {
            var letterId = await LetterService.GetCaseCompletionPreview(CaseFile.CaseFileId, Model);

            var url = $"api/letters/preview/{letterId}/true";
            // The URL is the letters preview endpoint with the returned letter id, and its last
            // segment is fixed to true.
            await JSRuntime.InvokeVoidAsync("OpenFileInNewTab", url);
        }
    }
}
