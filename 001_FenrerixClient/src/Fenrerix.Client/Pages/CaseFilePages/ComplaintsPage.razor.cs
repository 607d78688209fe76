/*
 * Code-behind for a complaints case-file page. Each time its parameters are set, it picks up the
 * notifications stored under its own page key before the base handling runs. It also receives a
 * complaint case-card CRUD API through dependency injection.
 */
using Microsoft.AspNetCore.Components;
using Fenrerix.Client.CaseCards;
using Fenrerix.Client.Shared.CaseFile;
using Fenrerix.Client.Commands;
using Serilog;
using Fenrerix.Shared;
using Fenrerix.Domain.Core;
using Fenrerix.Models.CaseCards;
using Fenrerix.Domain;

namespace Fenrerix.Client.Pages.CaseFilePages;

public partial class ComplaintsPage : CaseFilePageBase
{
    public ComplaintsPage()
    {
    }

    protected override string PageName { get; } = "klager";

    public DelegateCommand AddComplaintCommand = new DelegateCommand();

    private IList<NotificationInfo> _pageNotifications =
        new List<NotificationInfo>();

    ///<inheritdoc />
    protected override async Task OnParametersSetAsync()
    {
        if (PageNotificationsDict.TryGetValue(PageName, out var notificationInfoList))
        {
            _pageNotifications = notificationInfoList;
        }

        await base.OnParametersSetAsync();
    }

    /// <summary>
    /// The component framework fills this in through injection, and default! only silences the null
    /// warning until that happens.
    /// </summary>
    [Inject]
    private ICaseCardCrudApi<ComplaintCaseCardModel> CaseCardCrudApi { get; set; } = default!;
}
