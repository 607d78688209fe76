using Fenrerix.Domain;
using Fenrerix.Server.Authentication;
using Fenrerix.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace Fenrerix.Server.Controllers;

[ApiController]
[Authorize]
[Route("api/Notifications")]
public class NotificationsController(INotificationRepository repository, CurrentUser currentUser) : ControllerBase
{
    private const int NewestCount = 5;

    [HttpGet("GetNewestAsync")]
    public async Task<NotificationsOverviewInfo> GetNewest()
    {
        var unread = MyNotifications().Where(x => !x.HasBeenRead);
        return new NotificationsOverviewInfo
        {
            NewestNotificationInfos = (await unread.Include(x => x.CaseFile).OrderByDescending(x => x.Created).Take(NewestCount).ToListAsync())
                .Select(x => x.ToInfo()).ToList(),
            TotalNotificationCount = await unread.CountAsync()
        };
    }

    private IQueryable<Notification> MyNotifications()
        => repository.GetNotifications().Where(x => x.UserId == currentUser.UserId);
}
