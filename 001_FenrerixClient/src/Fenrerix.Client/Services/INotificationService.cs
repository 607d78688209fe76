/*
 * Declares notification reads and mark-as-read, plus a NotificationsChanged event for subscribers.
 * The signatures allow a null page argument and a null case-file result.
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

public interface INotificationService
{
    event EventHandler? NotificationsChanged;
    Task<NotificationsOverviewInfo> GetNewestNotificationsAsync();
    Task<PagingResponse<NotificationInfo>> GetPagedNotificationsAsync(int? page);
    Task<IList<NotificationInfo>?> GetCaseFileNotifications(Guid caseFileId);
    Task MarkAsRead(Guid notificationId);
}
