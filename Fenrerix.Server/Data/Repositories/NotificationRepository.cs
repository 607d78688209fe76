/*
 * Lists notifications and adds them, either a notification already built or one assembled from its
 * parts.
 */
using Fenrerix.Domain;
using Fenrerix.Domain.Core;

namespace Fenrerix.Server.Data;

public class NotificationRepository(FenrerixDbContext db) : INotificationRepository
{
    public IQueryable<Notification> GetNotifications() => db.Notifications;

    public void Add(Notification notification) => db.Notifications.Add(notification);

    /// <summary>
    /// notificationType, entityId and extraNotificationText may all be null, and the last defaults
    /// to null. The notification is staged, not saved, and returned to the caller.
    /// </summary>
    public Notification Add(Guid userId, Guid caseFileId, string text, NotificationType? notificationType,
        Guid? entityId, ExtraNotificationTextEnum? extraNotificationText = default)
    {
        var notification = new Notification
        {
            UserId = userId,
            CaseFileId = caseFileId,
            Text = text,
            NotificationType = notificationType,
            EntityId = entityId,
            ExtraNotificationText = extraNotificationText
        };
        db.Notifications.Add(notification);
        return notification;
    }
}
