/*
 * Shows the history of the current case file as a timeline. After the base class has initialised,
 * the historic case cards of that case file are fetched once and passed to a timeline component
 * that renders entry titles as links.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared.Timeline;
using Fenrerix.Models.CaseCards;

namespace Fenrerix.Client.Pages.CaseFilePages;

[Authorize(Roles = "Supervisor,CaseWorker,CentralAssessor")]
[Layout(typeof(CaseFileLayout))]
[Route("/sager/{CaseFileNumber}/historik/")]
public class HistoryPage : CaseFilePageBase
{
    [Inject]
    private ICaseFileService CaseFileService { get; set; }
    
    protected override string PageName { get; } = "historik";
    /// <summary>
    /// Stays null until the fetch in OnInitializedAsync completes, so the first render passes a
    /// null list to the timeline.
    /// </summary>
    public List<TimelineEntryModel>? TimelineEntries { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<div class=\"d-flex flex-row justify-content-between\" b-nsfn87i62f><h4 b-nsfn87i62f>Historik</h4></div>\r\n");
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "card card-height");
        builder.AddAttribute(3, "b-nsfn87i62f");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "card-body");
        builder.AddAttribute(6, "b-nsfn87i62f");
        builder.OpenComponent<SytenexTimeline>(7);
        builder.AddComponentParameter(8, "TimelineEntries", TimelineEntries);
        builder.AddComponentParameter(9, "LinkInTitle", true);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // The base call comes first because the next line reads CaseFile, and it does so only
        // after the base call has finished.
        await base.OnInitializedAsync();
        TimelineEntries = (await CaseFileService.GetHistoricCaseCardsAsync(CaseFile.CaseFileId)).ToList();
    }
}
