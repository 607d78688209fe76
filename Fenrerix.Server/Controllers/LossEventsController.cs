using Fenrerix.Domain;
using Fenrerix.Models.CaseCards;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace Fenrerix.Server.Controllers;

[ApiController]
[Route("api/LossEvents")]
public class LossEventsController(ILossEventRepository repository) : ControllerBase
{
    /// <summary>
    /// The loss events that claims can still be filed for.
    /// </summary>
    [HttpGet("CurrentInfos")]
    public async Task<IEnumerable<LossEventInfo>> GetCurrentInfos()
    {
        var now = DateTimeOffset.Now;
        return (await repository.GetAll().Where(x => x.ClaimsFilingDeadline >= now).OrderByDescending(x => x.EventDate).ToListAsync())
            .Select(x => x.ToInfo());
    }
}
