/*
 * Answers the signed-in user's notification requests. Every read starts from MyNotifications,
 * which keeps only rows with the current user's id, and goes through Newest, which loads each
 * notification's case file and sorts newest first so Info can fill in the case number and title
 * styling. MarkAsRead instead looks the notification up among all of them and checks ownership
 * with the domain's rule before setting HasBeenRead and saving.
 */
using Fenrerix.Domain;
using Fenrerix.Models;
using Fenrerix.Server.Authentication;
using Fenrerix.Server.Data;
using Fenrerix.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace Fenrerix.Server.Controllers;

/// <summary>
/// The signed-in user's own notifications: the newest unread ones for the header bell, all of them page by page
/// (newest first), the unread ones of a case file for its page badges, and marking one read.
/// </summary>
[ApiController]
[Authorize]
[Route("api/Notifications")]
public class NotificationsController(INotificationRepository repository, ICaseFileService caseFileService, CurrentUser currentUser, FenrerixDbContext db)
    : ControllerBase
{
    /// <summary>
    /// How many unread notifications the bell lists; the count returned beside them covers all
    /// unread ones.
    /// </summary>
    private const int NewestCount = 5;
    /// <summary>
    /// Fixed page size; the client only chooses the page number.
    /// </summary>
    private const int PageSize = 20;

    [HttpGet("GetNewestAsync")]
    public async Task<NotificationsOverviewInfo> GetNewest()
    {
        // Kept as a query so it runs twice: once for the newest five and once for the full unread
        // count.
        var unread = MyNotifications().Where(x => !x.HasBeenRead);
        return new NotificationsOverviewInfo
        {
            NewestNotificationInfos = (await Newest(unread).Take(NewestCount).ToListAsync()).Select(Info).ToList(),
            TotalNotificationCount = await unread.CountAsync()
        };
    }

    [HttpGet]
    public async Task<PagingResponse<NotificationInfo>> Get(int? pageNumber)
    {
        // Null or anything below 1 means page 1; page 3 skips 40 notifications.
        var page = Math.Max(pageNumber ?? 1, 1);
        var mine = MyNotifications();
        // Counted over all of the user's notifications, read or not.
        var totalCount = await mine.CountAsync();
        var items = await Newest(mine).Skip((page - 1) * PageSize).Take(PageSize).ToListAsync();
        return new PagingResponse<NotificationInfo>
        {
            Items = items.Select(Info).ToList(),
            Pagination = new PaginationModel { CurrentPage = page, PageSize = PageSize, TotalCount = totalCount }
        };
    }

    [HttpGet("CaseFile/{caseFileId:guid}")]
    public async Task<ActionResult<IList<NotificationInfo>>> GetForCaseFile(Guid caseFileId)
    {
        // An unknown case file gives 404 instead of an empty list; for a known one only the user's
        // unread notifications come back, unpaged.
        if (!caseFileService.CaseFileExists(caseFileId))
            return NotFound("Sagen findes ikke.");
        var unread = MyNotifications().Where(x => x.CaseFileId == caseFileId && !x.HasBeenRead);
        return (await Newest(unread).ToListAsync()).Select(Info).ToList();
    }

    [HttpPut("{notificationId:guid}")]
    public async Task<IActionResult> MarkAsRead(Guid notificationId)
    {
        // Searched among all notifications, not just the user's, so someone else's gives 403
        // rather than 404.
        var notification = await repository.GetNotifications().SingleOrDefaultAsync(x => x.NotificationId == notificationId);
        if (notification == null)
            return NotFound("Notifikationen findes ikke.");
        var user = await currentUser.GetUserAsync();
        // The domain's ownership rule is an expression, compiled here and run on the loaded
        // entity; a missing user is refused too.
        if (user == null || !Notification.UserIsAuthorizedToModifyNotification(user).Compile()(notification))
            return StatusCode(StatusCodes.Status403Forbidden, "Du kan kun markere dine egne notifikationer som læst.");
        // Marking an already read notification sets true again and still answers 204.
        notification.HasBeenRead = true;
        await db.SaveChangesAsync();
        return NoContent();
    }

    private IQueryable<Notification> MyNotifications()
        => repository.GetNotifications().Where(x => x.UserId == currentUser.UserId);

    private static IQueryable<Notification> Newest(IQueryable<Notification> notifications)
        => notifications.Include(x => x.CaseFile).OrderByDescending(x => x.Created);

    /// <summary>
    /// A read notification's title is shown subdued.
    /// </summary>
    private static NotificationInfo Info(Notification notification)
    {
        var info = notification.ToInfo();
        // Unread notifications get an empty style and keep the default look.
        info.TitleStyling = notification.HasBeenRead ? "text-muted fw-normal" : "";
        return info;
    }
}
