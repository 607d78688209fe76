/*
 * Supplies the form's runtime state: the cascaded edit modals, a label chosen from the model's
 * runtime type, and the validation hook the yes/no groups call. Model may be a flood or a
 * storm-surge report, and each branch uses the modal cascaded for that type.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Fenrerix.Client.Shared;
using Fenrerix.Models.CaseCards.Reports;

namespace Fenrerix.Client.CaseCards.Reports
{
    public partial class WaterEventReportCaseCardForm
    {
        [CascadingParameter] public EditModal<StormSurgeEventReportCaseCardModel, WaterEventReportCaseCardForm> StormSurgeEditModal { get; set; } = null!;
        [CascadingParameter] public EditModal<FloodEventReportCaseCardModel, WaterEventReportCaseCardForm> FloodEditModal { get; set; } = null!;

        string Type { get; set; }

        /// <summary>
        /// Type is picked by matching the model's runtime type. For any other model, Type keeps its
        /// earlier value.
        /// </summary>
        protected override Task OnParametersSetAsync()
        {
            switch (Model)
            {
                case FloodEventReportCaseCardModel:
                    Type = "oversvømmelse";
                    break;
                case StormSurgeEventReportCaseCardModel:
                    Type = "stormflod";
                    break;
            }
            return base.OnParametersSetAsync();
        }

        /// <summary>
        /// Turns the field name into a field identifier on the matching modal's EditContext and
        /// raises a change notification. For any other model type, it does nothing.
        /// </summary>
        public void TriggerValidation(string field)
        {
            switch (Model)
            {
                case FloodEventReportCaseCardModel:
                    FloodEditModal.Context.NotifyFieldChanged(FloodEditModal.Context.Field(field));
                    break;
                case StormSurgeEventReportCaseCardModel:
                    StormSurgeEditModal.Context.NotifyFieldChanged(StormSurgeEditModal.Context.Field(field));
                    break;
            }
        }
    }
}
