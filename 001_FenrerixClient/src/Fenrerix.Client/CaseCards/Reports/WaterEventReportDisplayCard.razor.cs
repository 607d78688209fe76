/*
 * Renders a water event report case card with its inspection date and supplies a delete-command
 * fragment for it. The fragment wires an edit command, dialog texts and a delete callback into a
 * shared delete component, and that callback removes the card through the injected CRUD API.
 */
using System;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Fenrerix.Client.Commands;
using Fenrerix.Client.Shared;
using Fenrerix.Domain.Core;
using Fenrerix.Models.CaseCards;
using Fenrerix.Models.CaseCards.Reports;

namespace Fenrerix.Client.CaseCards.Reports;
public partial class WaterEventReportDisplayCard<TCaseCardModel> : CaseCardComponent<TCaseCardModel>
    where TCaseCardModel : WaterEventReportCaseCardModel, new()
{
    /// <summary>
    /// When CaseCard or its InspectionDate is null, fixed placeholder text is shown instead of a
    /// formatted date and time.
    /// </summary>
    private string DateString =>
        CaseCard?.InspectionDate is null
            ? "Ikke angivet"
            : CaseCard.InspectionDate.Value.ToSytenexDateWithTime();

    [Parameter]
    public string TitleString { get; set; }

    public DelegateCommand EditCommand = new();
    /// <summary>
    /// Runs through the EventCallback built in DeleteCommandFragment; the model argument is not
    /// read, and the ids come from CaseFile and CaseCard.
    /// </summary>
    private async Task Delete(TCaseCardModel model)
    {
        await CaseCardCrudApi.DeleteAsync(CaseFile.CaseFileId, CaseCard.CaseCardId);
    }

    [Inject]
    private ICaseCardCrudApi<TCaseCardModel> CaseCardCrudApi { get; set; }

    /// <summary>
    /// Reads CaseCard.CaseCardId directly, so CaseCard must be non-null whenever this fragment
    /// renders.
    /// </summary>
    private RenderFragment DeleteCommandFragment => builder =>
    {
        builder.OpenComponent<SytenexDeleteCaseCardCommand<TCaseCardModel, WaterEventReportCaseCardForm>>(0);
        builder.AddComponentParameter(1, "Command", EditCommand);
        builder.AddComponentParameter(2, "CaseCardId", (Guid?)CaseCard.CaseCardId);
        // A null TitleString concatenates as an empty string, which leaves empty parentheses in
        // the title.
        builder.AddComponentParameter(3, "DialogTitle", "Redigér hændelsesrapport (" + TitleString + ")");
        builder.AddComponentParameter(4, "Delete", EventCallback.Factory.Create<TCaseCardModel>(this, Delete));
        builder.AddComponentParameter(5, "DeleteButtonText", "Slet hændelsesrapport");
        builder.AddComponentParameter(6, "DeleteWarningText", "Vil du slette hændelsesrapporten?");
        builder.CloseComponent();
    };
}
