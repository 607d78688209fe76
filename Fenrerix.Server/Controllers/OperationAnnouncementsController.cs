using Fenrerix.Domain;
using Fenrerix.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace Fenrerix.Server.Controllers;

[ApiController]
[Route("api/OperationAnnouncements")]
public class OperationAnnouncementsController(IOperationAnnouncementsRepository repository) : ControllerBase
{
    [HttpGet("active")]
    public async Task<IEnumerable<OperationAnnouncementModel>> GetActive()
    {
        var now = DateTimeOffset.Now;
        return (await repository.GetAll.Where(x => x.ActiveFrom <= now && now <= x.ActiveTo).ToListAsync())
            .Select(x => x.ToModel());
    }
}
