/*
 * Shapes notifications for display. One shape is a single notification, whose type is nullable and
 * which may point to an entity and a case file number. The other is an overview with the newest
 * notifications and a separate total count.
 */
using Fenrerix.Domain.Core;

namespace Fenrerix.Shared;

public class NotificationInfo
{
    public Guid NotificationId { get; set; }
    public NotificationType? NotificationType { get; set; }
    public Guid? EntityId { get; set; }
    public string? CaseFileNumber { get; set; }
    public DateTimeOffset Created { get; set; }
    public string? Text { get; set; }
    public bool HasBeenRead { get; set; }
    public string? TitleStyling { get; set; }
}

public class NotificationsOverviewInfo
{
    public IList<NotificationInfo> NewestNotificationInfos { get; set; } = [];
    public int TotalNotificationCount { get; set; }
}
