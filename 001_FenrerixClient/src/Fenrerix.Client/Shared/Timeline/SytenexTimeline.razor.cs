/*
 * Renders timeline entries and opens modals from them: clicking a title opens TimelineModal with
 * the card's whole history, and clicking a version opens HistoricCaseCardModal for that single
 * point in time. Both pass values by parameter name, so each key must match a parameter on the
 * target component.
 */
using Blazored.Modal;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Fenrerix.Domain.Core;
using Fenrerix.Models.CaseCards;
using static System.String;

namespace Fenrerix.Client.Shared.Timeline
{
    public partial class SytenexTimeline
    {
        [Parameter] public List<TimelineEntryModel> TimelineEntries { get; set; }

        [Parameter] public bool LinkInTitle { get; set; }

        [Parameter] public bool Narrow { get; set; }

        [Inject]
        private IModalService ModalService { get; set; }

        private async Task TitleClicked(TimelineEntryModel entry)
        {
            var options = new ModalOptions()
            {
            };
            
            var parameters = new ModalParameters();
            // nameof gives "CaseFileId", which must equal the parameter property name on
            // TimelineModal; renaming either side breaks the binding.
            parameters.Add(nameof(entry.CaseFileId), entry.CaseFileId);
            parameters.Add(nameof(entry.CaseCardId), entry.CaseCardId);
            parameters.Add(nameof(entry.Description), entry.Description);
            
            // Empty from System.String gives the modal no title, and the empty options leave the
            // library defaults.
            ModalService.Show<TimelineModal>(Empty, parameters, options);
        }

        protected async Task VersionClicked(TimelineEntryModel entry)
        {
            var options = new ModalOptions()
            {
            };
            
            var parameters = new ModalParameters();
            parameters.Add(nameof(entry.CaseFileId), entry.CaseFileId);
            parameters.Add(nameof(entry.CaseCardId), entry.CaseCardId);
            parameters.Add(nameof(entry.Description), entry.Description);
            // These extra values fill the remaining required parameters of HistoricCaseCardModal,
            // which uses UtcPointInTime to load the case file.
            parameters.Add(nameof(entry.CaseCardType), entry.CaseCardType);
            parameters.Add(nameof(entry.ChangedDate), entry.ChangedDate);
            parameters.Add(nameof(entry.ChangedByUser), entry.ChangedByUser);
            parameters.Add(nameof(entry.UtcPointInTime), entry.UtcPointInTime);
            
            ModalService.Show<HistoricCaseCardModal>(Empty, parameters, options);
        }
    }
}
