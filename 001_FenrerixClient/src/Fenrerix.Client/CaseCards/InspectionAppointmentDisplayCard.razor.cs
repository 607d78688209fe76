/*
 * Code-behind for an inspection-appointment case card display that can delete its card through the
 * injected CRUD service.
 */
using Microsoft.AspNetCore.Components;
using Fenrerix.Client.Commands;
using Fenrerix.Client.Shared;
using Fenrerix.Models.CaseCards;

namespace Fenrerix.Client.CaseCards
{
    public partial class InspectionAppointmentDisplayCard : CaseCardComponent<InspectionAppointmentCaseCardModel>
    {
        [Inject] private ICaseCardCrudApi<InspectionAppointmentCaseCardModel> CaseCardCrudApi { get; set; } = null!;
        public DelegateCommand EditCommand = new();

        /// <summary>
        /// The delete targets the card named by the inherited CaseFile.CaseFileId and
        /// CaseCard.CaseCardId.
        /// </summary>
        private async Task Delete(InspectionAppointmentCaseCardModel model)
        {
            await CaseCardCrudApi.DeleteAsync(CaseFile.CaseFileId, CaseCard.CaseCardId);
        }
    }
}
