/*
 * A modal that shows a case file as it stood at one moment: on initialization it fetches the
 * historic case file for CaseFileId at UtcPointInTime, while the other parameters describe which
 * card changed, when and by whom. Closing reports a cancel result to the enclosing Blazored modal.
 */
using Blazored.Modal;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Fenrerix.Client.Services;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;

namespace Fenrerix.Client.Shared.Timeline
{

    public partial class HistoricCaseCardModal
    {
        [Parameter, EditorRequired]
        public Guid CaseCardId { get; set; }

        [Parameter, EditorRequired]
        public Guid CaseFileId { get; set; }

        [Parameter, EditorRequired]
        public string Description { get; set; }

        [Parameter, EditorRequired]
        public CaseCardType CaseCardType { get; set; }

        [Parameter, EditorRequired]
        public long UtcPointInTime { get; set; }

        [Parameter, EditorRequired]
        public DateTimeOffset ChangedDate { get; set; }

        [Parameter, EditorRequired]
        public string ChangedByUser { get; set; }

        [Inject]
        private ICaseFileService CaseFileService { get; set; }
        private CaseFileModel historicCaseFile;

        protected override async Task OnInitializedAsync()
        {
            // historicCaseFile stays null until this call returns, so the first render must cope
            // with a null model.
            historicCaseFile = await CaseFileService.GetHistoricCaseFileAsync(CaseFileId, UtcPointInTime);
            await base.OnInitializedAsync();
        }

        [CascadingParameter] public BlazoredModalInstance ModalInstance { get; set; }

        private async Task CloseModalAsync()
        {
            await ModalInstance.CloseAsync(ModalResult.Cancel());
        }

        /// <summary>
        /// Capitalizes only the first character, so "note" becomes "Note"; title needs at least one
        /// character, since title[0] throws on an empty string.
        /// </summary>
        private string ToUpperCase(string title)
        {
            var titleChar = char.ToUpper(title[0]);

            return titleChar + title[1..];
        }
    }
}
