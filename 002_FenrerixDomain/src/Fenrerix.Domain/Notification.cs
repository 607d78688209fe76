/*
 * Per-user notification tied to a case file, with an optional type, entity id and extra text, a
 * read flag that starts as false, and a creation time stamped at construction.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain;

public class Notification
{
    public Guid NotificationId { get; set; }

    public ExtraNotificationTextEnum? ExtraNotificationText { get; set; }

    [Required]
    public bool HasBeenRead { get; set; } = false;

    [Required]
    public Guid CaseFileId { get; set; }

    public CaseFile CaseFile { get; set; } = null!;

    [Required]
    public Guid UserId { get; set; }

    public User User { get; set; } = null!;

    public NotificationType? NotificationType { get; set; }

    public Guid? EntityId { get; set; }

    [StringLength(250)]
    [Required]
    public string Text { get; set; } = string.Empty;

    [Required]
    public DateTimeOffset Created { get; private set; } = DateTimeOffset.Now;

    /// <summary>
    /// Matches only notifications whose UserId equals the given user's UserId, so each user reads
    /// only their own notifications.
    /// </summary>
    public static Expression<Func<Notification, bool>> UserIsAuthorizedToReadNotification(User user)
    {
        return notification => notification.UserId == user.UserId;
    }

    /// <summary>
    /// Uses the same ownership rule as reading: a user may modify only their own notifications.
    /// </summary>
    public static Expression<Func<Notification, bool>> UserIsAuthorizedToModifyNotification(User user)
    {
        return notification => notification.UserId == user.UserId;
    }
}
