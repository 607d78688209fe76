/*
 * Code-behind for a case-file page that keeps a notification list for itself. Each time its
 * parameters are set, it takes the list stored under its own page key and then passes control to
 * the base class.
 */
using Microsoft.AspNetCore.Components;
using Fenrerix.Client.CaseCards;
using Fenrerix.Client.Shared.CaseFile;
using Fenrerix.Client.Commands;
using Serilog;
using Fenrerix.Shared;
using Fenrerix.Domain.Core;
using Fenrerix.Domain;
using Fenrerix.Models.CaseCards;

namespace Fenrerix.Client.Pages.CaseFilePages;

public partial class ClaimsPage : CaseFilePageBase
{
    public ClaimsPage()
    {
    }

    protected override string PageName { get; } = "anmeldelse";

    public DelegateCommand AddDamageLocationCommand = new DelegateCommand();

    public DelegateCommand AddDamagedObjectCommand = new DelegateCommand();

    public DelegateCommand AddAdditionalInformationCommand = new DelegateCommand();

    private IList<NotificationInfo> _pageNotifications =
        new List<NotificationInfo>();

    ///<inheritdoc />
    protected override async Task OnParametersSetAsync()
    {
        // When the dictionary has no entry for this key, the list from an earlier call, or the
        // initial empty list, stays in place.
        if (PageNotificationsDict.TryGetValue(PageName, out var notificationInfoList))
        {
            _pageNotifications = notificationInfoList;
        }

        await base.OnParametersSetAsync();
    }
}
