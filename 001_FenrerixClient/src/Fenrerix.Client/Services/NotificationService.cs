/*
 * Signals notification changes to subscribers and fetches notification data over HTTP. The service
 * does not cache anything: it raises NotificationsChanged so listeners can re-fetch. The event
 * fires from a timer started in the constructor, from the read methods and after a successful
 * mark-as-read.
 */
using Fenrerix.Shared;
using System.Collections.Generic;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http;
using Fenrerix.Client.Shared;
using System;

namespace Fenrerix.Client.Services;

public class NotificationService : INotificationService, IDisposable
{
    private readonly HttpClient _httpClient;
    private Timer? _timer;

    public event EventHandler? NotificationsChanged;

    public NotificationService(HttpClient httpClient)
    {
        _httpClient = httpClient;

        // start checking for notifications
        StartCheckingForNotificationChanges();
    }

    public async Task<NotificationsOverviewInfo> GetNewestNotificationsAsync()
    {
        return await _httpClient.GetFromJsonAsync<NotificationsOverviewInfo>("api/Notifications/GetNewestAsync/?");
    }

    /// <summary>
    /// The event is raised before the page is fetched, so listeners refresh alongside this request.
    /// </summary>
    public async Task<PagingResponse<NotificationInfo>> GetPagedNotificationsAsync(int? page)
    { 
        OnNotificationsChanged();

        // A null page falls back to page 1.
        var requestUri = QueryHelper.BuildRequestUri("api/Notifications/",
            new Dictionary<string, object>
            {
                {"pageNumber", page ?? 1}
            });

        return await _httpClient.GetFromJsonAsync<PagingResponse<NotificationInfo>>(requestUri);
    }

    public async Task<IList<NotificationInfo>?> GetCaseFileNotifications(Guid caseFileId)
    {
        OnNotificationsChanged();
        return await _httpClient.GetFromJsonAsync<IList<NotificationInfo>>($"api/Notifications/CaseFile/{caseFileId}");
    }

    public async Task MarkAsRead(Guid notificationId)
    {
        var response = await _httpClient.PutAsync($"api/Notifications/{notificationId}", null);
        // The event below is raised only after this status check returns.
        response.SytenexEnsureSuccessStatusCode();
        
        // INFO: Get new notifications
        OnNotificationsChanged();
    }

    private void OnNotificationsChanged() => NotificationsChanged?.Invoke(this, EventArgs.Empty);

    private void StartCheckingForNotificationChanges()
    {
        // INFO: Fetch notifications
        _timer = new Timer(_ => OnNotificationsChanged(), null, 0, (int)TimeSpan.FromMinutes(3).TotalMilliseconds);
    }

    public void Dispose()
    {
        _timer?.Dispose();
    }
}
