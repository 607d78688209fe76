/*
 * Queries notifications and adds them, either as a ready object or from a user, case file and
 * text. The second form takes an optional type, entity and extra text and returns the created
 * notification.
 */
using System;
using System.Linq;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain;

public interface INotificationRepository
{
    IQueryable<Notification> GetNotifications();
    void Add(Notification notification);
    Notification Add(Guid userId, Guid caseFileId, string text, NotificationType? notificationType,
        Guid? entityId, ExtraNotificationTextEnum? extraNotificationText = default);
}
