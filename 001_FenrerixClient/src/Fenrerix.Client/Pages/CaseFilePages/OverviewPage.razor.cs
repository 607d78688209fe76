/*
 * Shows a case file's overview page: an accounting summary and the latest state of each case card.
 * On first load and on each case-file reload, the page fills the accounting view first and
 * renders, then loads the timeline and renders again. The full and injured-party accounting
 * results are cached in separate fields until the case-file data is removed.
 */
using Microsoft.AspNetCore.Components;
using Fenrerix.Client.Pages.CaseFilePages.Overview;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared.CaseFile;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;
using Fenrerix.Server.Controllers;
using Fenrerix.Shared;


namespace Fenrerix.Client.Pages.CaseFilePages;

[Layout(typeof(CaseFileLayout))]
[Route("/sager/{CaseFileNumber}")]
[Route("/sager/{CaseFileNumber}/overblik")]
public partial class OverviewPage : CaseFilePageBase
{
    protected override string PageName { get; } = "overblik";
    [Inject]
    private ICaseFileService CaseFileService { get; set; }

    [Inject]
    private IAccountingApi AccountingService { get; set; }
    
    private List<TimelineEntryModel> LastestChanges { get; set; }

    private AccountingOverviewInfo _shownAccountingOverview;

    private AccountingOverviewInfo _fullAccountingOverviewInfo;
    private AccountingOverviewInfo _injuredPartyAccountingOverview;

    /// <summary>
    /// True only when a role is set and all of its flag bits lie inside the combined mask of the
    /// four staff roles. With no role it is false, so the injured-party accounting is loaded.
    /// </summary>
    private bool UserIsNotInjuredParty => CaseFileUserRole.HasValue &&
                                          (CaseFileRole.Caseworker |
                                           CaseFileRole.Administrator |
                                           CaseFileRole.LocalAssessor |
                                           CaseFileRole.SuperVisor).HasFlag(CaseFileUserRole.Value);

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
        await SwitchAccountingViewHandler(UserIsNotInjuredParty);
        // Rendering here lets the accounting appear before the slower timeline request finishes.
        StateHasChanged();
        LastestChanges = await GetTimelineEntries();
        StateHasChanged();
    }

    protected override async Task LoadCaseFileRelatedData()
    {
        await SwitchAccountingViewHandler(UserIsNotInjuredParty);
        StateHasChanged();
        LastestChanges = await GetTimelineEntries();
        StateHasChanged();
    }

    /// <summary>
    /// Clearing both cached overviews makes the next switch fetch fresh data for the newly loaded
    /// case file.
    /// </summary>
    protected override void RemoveCaseFileRelatedData()
    {
        base.RemoveCaseFileRelatedData();
        LastestChanges = null;
        _shownAccountingOverview = null;
        _injuredPartyAccountingOverview = null;
        _fullAccountingOverviewInfo = null;
        StateHasChanged();
    }

    /// <summary>
    /// Keeps only the newest entry per case card. For example, card A at 10:00 and 11:00 plus card
    /// B at 09:00 yields A at 11:00 and B at 09:00, in first-seen card order.
    /// </summary>
    private async Task<List<TimelineEntryModel>> GetTimelineEntries()
    {
        var caseCards = (await CaseFileService.GetHistoricCaseCardsAsync(CaseFile.CaseFileId)).ToList();
        var grouppedByCardId = caseCards.GroupBy(x => x.CaseCardId);
        return grouppedByCardId.Select(caseCardGroup => caseCardGroup.MaxBy(x => x.UtcPointInTime))
            .ToList();
    }

    private async Task SwitchAccountingViewHandler(bool showFullAccountingOverview)
    {
        // The shown overview is cleared and rendered first, so the view is empty while a fetch
        // runs.
        _shownAccountingOverview = null;
        StateHasChanged();

        // Each variant is fetched only while its field is null, then reused on later switches.
        if (showFullAccountingOverview && _fullAccountingOverviewInfo == null)
        {
            _fullAccountingOverviewInfo = await AccountingService.GetAccounting(CaseFile.CaseFileId);
        }

        if (showFullAccountingOverview == false && _injuredPartyAccountingOverview == null)
        {
            _injuredPartyAccountingOverview = await AccountingService.GetInjuredPartyAccounting(CaseFile.CaseFileId);
        }
        
        _shownAccountingOverview = showFullAccountingOverview
            ? _fullAccountingOverviewInfo
            : _injuredPartyAccountingOverview;

        StateHasChanged();
    }
}
