using Fenrerix.Shared;
using Microsoft.AspNetCore.Mvc;

namespace Fenrerix.Server.Controllers;

[ApiController]
[Route("api/attachments")]
public class AttachmentsController(AttachmentConfigurationInfo configuration) : ControllerBase
{
    /// <summary>
    /// The file types and the size an attachment may have, as set in appsettings.json; the client loads it at start.
    /// </summary>
    [HttpGet("configuration")]
    public AttachmentConfigurationInfo GetConfiguration() => configuration;
}
