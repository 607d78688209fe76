/*
 * Shows the user's notifications one page at a time, taking the page number from the "side" query
 * parameter. Each load goes through GetNotifications, and its paging response is split into the
 * item and pagination fields that the markup renders. Loads run when parameters are set, after an
 * unread notification is marked read, and when UpdatePage rereads the browser URL.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared;
using Fenrerix.Client.Shared.Search;
using Fenrerix.Models;
using Fenrerix.Shared;
using System.Web;

namespace Fenrerix.Client.Pages;

[Layout(typeof(ContentLayout))]
[Route("/notifikationer")]
[Authorize(Policy = "ProfileComplete")]
public partial class NotificationListPage : ComponentBase
{
    [Inject]
    private IJSRuntime JSRuntime { get; set; }

    [Inject]
    private INotificationService _notificationService { get; set; }

    private IEnumerable<NotificationInfo> _notifications;
    private PaginationModel _pagination;
    [Parameter] [SupplyParameterFromQuery(Name = "side")] public int? PageNumber { get; set; }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
    }

    protected override async Task OnParametersSetAsync()
    {
        (_notifications, _pagination) = await GetNotifications();
        await base.OnParametersSetAsync();

    }

    private async Task MarkAsRead(NotificationInfo notification)
    {
        // Read notifications cause no service call and no reload.
        if (notification.HasBeenRead is false)
        {
            await _notificationService.MarkAsRead(notification.NotificationId);
            (_notifications, _pagination) = await GetNotifications();
        }
    }

    private async Task UpdatePage()
    {
        var uri = new Uri(await JSRuntime.InvokeAsync<string>("getCurrentURL"));
        var queryStrings = HttpUtility.ParseQueryString(uri.Query);
        // Only the first "side" value counts; without one PageNumber becomes null, and a
        // non-numeric value makes Convert.ToInt32 throw.
        PageNumber = queryStrings.GetValues("side")?[0] != null ? Convert.ToInt32(queryStrings.GetValues("side")?[0]) : null;

        (_notifications, _pagination) = await GetNotifications();
    }

    private async Task<PagingResponse<NotificationInfo>> GetNotifications()
    {
        return await _notificationService.GetPagedNotificationsAsync(PageNumber);
    }

    private static string GetHref(NotificationInfo notification)
    {
        var page = NotificationTypeResolver.GetPage(notification.NotificationType);

        // The entity id is appended only when it exists and the page is not "overblik", so case
        // 12, page p and entity 7 give "sager/12/p/7".
        var endOfPath = notification.EntityId.HasValue && page != "overblik" ? $"/{notification.EntityId}" : "";

        return $"sager/{notification.CaseFileNumber}/{page}{endOfPath}";
    }
}
