/*
 * Serves the attachments of case cards and the temporary attachments of a user who is filing a
 * claim. Storage goes through AttachmentStore, queries through AttachmentRepository and file paths
 * through AttachmentFiles. Each case-card action first passes FindCardAsync, which checks sign-in,
 * the case file, the user's role and AttachmentRules for reading or for changing. When given a
 * past UTC instant, it checks against the card as it was then, rebuilt by CaseCardHistory.
 * Temporary actions only check that the route's user id is the signed-in user. Uploads pass
 * ReadFileAsync, which fits the request body limit to the configured size and refuses missing,
 * empty, oversized or disallowed files. Each finder returns either the entity or a refusal, which
 * the action returns as its result.
 */
using Fenrerix.Domain;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Server.Attachments;
using Fenrerix.Server.Authentication;
using Fenrerix.Server.CaseFiles;
using Fenrerix.Server.Data;
using Fenrerix.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Net.Http.Headers;

namespace Fenrerix.Server.Controllers;

/// <summary>
/// The attachments of the case cards (seen and changed as the user's role on the case file lets the card be), and the
/// temporary attachments a user uploads while filing a claim (only the user's own). The media routes are reached by the
/// browser itself (img/video src, links) with the sign-in cookie. The attachments of a card as they were at a point in
/// time (<c>…/temporal?asOfTicks=</c>, UTC ticks) come from their versions.
/// </summary>
[ApiController]
[Authorize]
[Route("api/attachments")]
public class AttachmentsController(
    AttachmentConfigurationInfo configuration,
    AttachmentStore store,
    AttachmentRepository attachments,
    AttachmentFiles files,
    ICaseFileService caseFileService,
    CurrentUser currentUser,
    FenrerixDbContext db) : ControllerBase
{
    /// <summary>
    /// The file types and the size an attachment may have, as set in appsettings.json; the client loads it at start.
    /// </summary>
    [AllowAnonymous]
    [HttpGet("configuration")]
    public AttachmentConfigurationInfo GetConfiguration() => configuration;

    // The attachments of a case card.

    [HttpGet("{caseFileId:guid}/{caseCardId:guid}")]
    public async Task<ActionResult<IEnumerable<AttachmentModel>>> GetAttachments(Guid caseFileId, Guid caseCardId)
    {
        // Only the refusal matters here; the card itself is not needed to list its attachments.
        var (_, refusal) = await FindCardAsync(caseFileId, caseCardId, change: false);
        if (refusal != null)
            return refusal;
        // The rows are only read and mapped, so they are not tracked.
        var found = await attachments.GetByCaseCard(caseFileId, caseCardId).AsNoTracking().ToListAsync();
        // Sorting by file name happens in memory after loading.
        return found.OrderBy(x => x.FileName).Select(store.ToModel).ToList();
    }

    [HttpGet("{caseFileId:guid}/{caseCardId:guid}/temporal")]
    public async Task<ActionResult<IEnumerable<AttachmentModel>>> GetAttachmentsAsOf(Guid caseFileId, Guid caseCardId, long asOfTicks)
    {
        // Access is judged on the card as it was at asOfTicks, so a card deleted since can still
        // be listed if the role allowed reading it then.
        var (_, refusal) = await FindCardAsync(caseFileId, caseCardId, change: false, asOfTicks);
        if (refusal != null)
            return refusal;
        var found = await attachments.GetTemporalAttachmentsByCaseCardIdAsOfAsync(caseFileId, caseCardId, asOfTicks);
        // Each version wraps its row in Entity. Sorting here is on the mapped model's file name.
        return found.Select(x => store.ToModel(x.Entity)).OrderBy(x => x.FileName).ToList();
    }

    [HttpPost("{caseFileId:guid}/{caseCardId:guid}")]
    public async Task<ActionResult<AttachmentModel>> Upload(Guid caseFileId, Guid caseCardId)
    {
        // change: true applies RefuseChanging, which also takes the case file into account.
        var (card, refusal) = await FindCardAsync(caseFileId, caseCardId, change: true);
        if (refusal != null)
            return refusal;
        var (file, fileRefusal) = await ReadFileAsync();
        if (fileRefusal != null)
            return fileRefusal;
        // The card is non-null whenever refusal is null. The upload is cancelled if the client
        // aborts the request.
        return store.ToModel(await store.UploadAsync(card!.CaseFile, card, file!, HttpContext.RequestAborted));
    }

    [HttpPut("{caseFileId:guid}/{caseCardId:guid}")]
    public async Task<ActionResult> Modify(Guid caseFileId, Guid caseCardId, AttachmentModel model)
    {
        var (attachment, refusal) = await FindAttachmentAsync(caseFileId, caseCardId, model.AttachmentId, change: true);
        // The attachment id comes from the body model, not the route, and it must belong to the
        // route's case card.
        return refusal ?? await RenameAsync(attachment!, model);
    }

    [HttpDelete("{caseFileId:guid}/{caseCardId:guid}/{attachmentId:guid}")]
    public async Task<ActionResult> Delete(Guid caseFileId, Guid caseCardId, Guid attachmentId)
    {
        var (attachment, refusal) = await FindAttachmentAsync(caseFileId, caseCardId, attachmentId, change: true);
        if (refusal != null)
            return refusal;
        await store.DeleteAsync(attachment!);
        return NoContent();
    }

    /// <summary>The file: shown in the browser when the last segment is <c>true</c> (the client's img/video src), else downloaded.</summary>
    [HttpGet("{caseFileId:guid}/{caseCardId:guid}/{attachmentId:guid}")]
    [HttpGet("{caseFileId:guid}/{caseCardId:guid}/{attachmentId:guid}/{inline:bool}")]
    public async Task<ActionResult> GetFile(Guid caseFileId, Guid caseCardId, Guid attachmentId, bool inline = false)
    {
        var (attachment, refusal) = await FindAttachmentAsync(caseFileId, caseCardId, attachmentId, change: false);
        // The current attachment only; a deleted attachment is not served here, unlike the
        // thumbnail.
        return refusal ?? Serve(attachment!, inline);
    }

    /// <summary>
    /// An attachment deleted since (shown in a card as it was) is answered from its last version, on the card as it was then.
    /// </summary>
    [HttpGet("{caseFileId:guid}/{caseCardId:guid}/{attachmentId:guid}/thumbnail")]
    public async Task<ActionResult> GetThumbnail(Guid caseFileId, Guid caseCardId, Guid attachmentId)
    {
        // Falls back to history: when the attachment is no longer on the card, its last stored
        // version is used. Access is then checked on the card as it was when that version began.
        if (!await attachments.GetByCaseCard(caseFileId, caseCardId).AnyAsync(x => x.AttachmentId == attachmentId)
            && (await attachments.GetAttachmentTemporalAll(caseFileId, caseCardId, attachmentId)).LastOrDefault() is { } version)
        {
            var (_, versionRefusal) = await FindCardAsync(caseFileId, caseCardId, change: false, version.PeriodStart.Ticks);
            return versionRefusal ?? ServeThumbnail(version.Entity);
        }
        // With neither a current row nor any version, FindAttachmentAsync answers the card's
        // refusal or 404.
        var (attachment, refusal) = await FindAttachmentAsync(caseFileId, caseCardId, attachmentId, change: false);
        return refusal ?? ServeThumbnail(attachment!);
    }

    // The temporary attachments of the signed-in user, while filing a claim.

    [HttpGet("temp/{userId:guid}/{caseCardId:guid}")]
    public async Task<ActionResult<IEnumerable<AttachmentModel>>> GetTemporaryAttachments(Guid userId, Guid caseCardId)
    {
        // Temporary attachments belong to a user rather than a case, so only the user id is
        // checked.
        if (RefuseOtherUser(userId) is { } refusal)
            return refusal;
        var found = await attachments.GetTemporary(userId, caseCardId).AsNoTracking().ToListAsync();
        return found.OrderBy(x => x.FileName).Select(store.ToModel).ToList();
    }

    [HttpPost("temp/{userId:guid}/{caseCardId:guid}")]
    public async Task<ActionResult<AttachmentModel>> UploadTemporary(Guid userId, Guid caseCardId)
    {
        if (RefuseOtherUser(userId) is { } refusal)
            return refusal;
        var (file, fileRefusal) = await ReadFileAsync();
        if (fileRefusal != null)
            return fileRefusal;
        // The case card id only groups the temporary files; no card is looked up.
        return store.ToModel(await store.UploadTemporaryAsync(userId, caseCardId, file!, HttpContext.RequestAborted));
    }

    [HttpPut("temp/{userId:guid}/{caseCardId:guid}")]
    public async Task<ActionResult> ModifyTemporary(Guid userId, Guid caseCardId, AttachmentModel model)
    {
        var (attachment, refusal) = await FindTemporaryAsync(userId, caseCardId, model.AttachmentId);
        return refusal ?? await RenameAsync(attachment!, model);
    }

    [HttpDelete("temp/{userId:guid}/{caseCardId:guid}/{attachmentId:guid}")]
    public async Task<ActionResult> DeleteTemporary(Guid userId, Guid caseCardId, Guid attachmentId)
    {
        var (attachment, refusal) = await FindTemporaryAsync(userId, caseCardId, attachmentId);
        if (refusal != null)
            return refusal;
        await store.DeleteAsync(attachment!);
        return NoContent();
    }

    [HttpGet("temp/{userId:guid}/{caseCardId:guid}/{attachmentId:guid}")]
    [HttpGet("temp/{userId:guid}/{caseCardId:guid}/{attachmentId:guid}/{inline:bool}")]
    public async Task<ActionResult> GetTemporaryFile(Guid userId, Guid caseCardId, Guid attachmentId, bool inline = false)
    {
        var (attachment, refusal) = await FindTemporaryAsync(userId, caseCardId, attachmentId);
        return refusal ?? Serve(attachment!, inline);
    }

    [HttpGet("thumbnail/temp/{userId:guid}/{caseCardId:guid}/{attachmentId:guid}")]
    public async Task<ActionResult> GetTemporaryThumbnail(Guid userId, Guid caseCardId, Guid attachmentId)
    {
        var (attachment, refusal) = await FindTemporaryAsync(userId, caseCardId, attachmentId);
        return refusal ?? ServeThumbnail(attachment!);
    }

    // Finding and checking.

    /// <summary>
    /// The case card as it is (or as it was at the time, UTC ticks), if the user may see (or change) its attachments in the
    /// user's role on the case file.
    /// </summary>
    private async Task<(CaseCard? card, ActionResult? refusal)> FindCardAsync(Guid caseFileId, Guid caseCardId, bool change, long? asOfTicks = null)
    {
        var user = await currentUser.GetUserAsync();
        if (user == null)
            return (null, Answer(new(StatusCodes.Status401Unauthorized, "Du skal være logget ind.")));
        var caseFile = await caseFileService.GetCaseFileByIdAsync(caseFileId);
        if (caseFile == null)
            return (null, NotFound("Sagen findes ikke."));
        var role = CaseFileService.DetermineUserRole(caseFile, user);
        if (role == CaseFileRole.None)
            return (null, Answer(new(StatusCodes.Status403Forbidden, "Du har ikke adgang til sagen.")));
        // A past time rebuilds the whole case file as of that UTC instant. Precondition: the case
        // file existed at that time. The role, by contrast, is always taken from the current case
        // file.
        var cards = asOfTicks == null ? caseFile.CaseCards
            : (await new CaseCardHistory(db).CaseFileAsOfAsync(caseFileId, new DateTime(asOfTicks.Value, DateTimeKind.Utc)))!.CaseCards;
        // SingleOrDefault throws if two cards share the id.
        var card = cards.SingleOrDefault(x => x.CaseCardId == caseCardId);
        if (card == null)
            return (null, NotFound("Sagskortet findes ikke."));
        // Reading checks only the card and the role; changing also passes the case file.
        var refusal = change ? AttachmentRules.RefuseChanging(caseFile, card, role) : AttachmentRules.RefuseReading(card, role);
        // A refused card is withheld, so callers can rely on a non-null card whenever the refusal
        // is null.
        return refusal != null ? (null, Answer(refusal)) : (card, null);
    }

    private async Task<(Attachment? attachment, ActionResult? refusal)> FindAttachmentAsync(Guid caseFileId, Guid caseCardId, Guid attachmentId, bool change)
    {
        // The card's rules decide access to each of its attachments, and the attachment must
        // belong to that card.
        var (_, refusal) = await FindCardAsync(caseFileId, caseCardId, change);
        if (refusal != null)
            return (null, refusal);
        var attachment = await attachments.GetByCaseCard(caseFileId, caseCardId).SingleOrDefaultAsync(x => x.AttachmentId == attachmentId);
        return attachment == null ? (null, NotFound("Bilaget findes ikke.")) : (attachment, null);
    }

    private async Task<(TemporaryAttachment? attachment, ActionResult? refusal)> FindTemporaryAsync(Guid userId, Guid caseCardId, Guid attachmentId)
    {
        if (RefuseOtherUser(userId) is { } refusal)
            return (null, refusal);
        var attachment = await attachments.GetTemporary(userId, caseCardId).SingleOrDefaultAsync(x => x.AttachmentId == attachmentId);
        return attachment == null ? (null, NotFound("Bilaget findes ikke.")) : (attachment, null);
    }

    /// <summary>
    /// A mismatch is 403 for every role, since the code makes no exception for administrators.
    /// </summary>
    private ActionResult? RefuseOtherUser(Guid userId)
        => currentUser.UserId == userId
            ? null
            : Answer(new(StatusCodes.Status403Forbidden, "Du kan kun se og ændre dine egne midlertidige bilag."));

    /// <summary>
    /// The multipart field "file", checked against the permitted extensions and the largest size allowed.
    /// </summary>
    private async Task<(IFormFile? file, ActionResult? refusal)> ReadFileAsync()
    {
        // Room for the multipart headers around a file of the largest size allowed.
        var limit = configuration.MaxAllowedSize + 64 * 1024;
        // The server's body limit is set to the same value while it is still settable. It becomes
        // read-only once reading of the body has started.
        if (HttpContext.Features.Get<IHttpMaxRequestBodySizeFeature>() is { IsReadOnly: false } bodySize)
            bodySize.MaxRequestBodySize = limit;
        // A non-form request gets the same message as a missing file.
        if (!Request.HasFormContentType)
            return (null, BadRequest("Vælg en fil."));

        IFormCollection form;
        try
        {
            // The multipart reader is capped at the same limit, so an oversized file fails while
            // it is being read.
            form = await Request.ReadFormAsync(new FormOptions { MultipartBodyLengthLimit = limit }, HttpContext.RequestAborted);
        }
        catch (Exception e) when (e is BadHttpRequestException { StatusCode: StatusCodes.Status413PayloadTooLarge }
                                       || e is InvalidDataException && e.Message.Contains("limit"))
        {
            // Both the server's 413 and the multipart reader's limit error, recognised by its
            // message text, become the configured too-large answer.
            return (null, Answer(AttachmentRules.TooLarge(configuration)));
        }

        // Only the field named file is used; any other files in the form are ignored.
        var file = form.Files.GetFile("file");
        if (file == null)
            return (null, BadRequest("Vælg en fil."));
        // An empty file is refused before the extension and size checks.
        if (file.Length == 0)
            return (null, BadRequest("Filen er tom."));
        // The extension of the client's file name and the length are checked against the
        // configuration.
        return AttachmentRules.RefuseUpload(file.FileName, file.Length, configuration) is { } refusal
            ? (null, Answer(refusal))
            : (file, null);
    }

    private async Task<ActionResult> RenameAsync(AttachmentBase attachment, AttachmentModel model)
    {
        // Shared by case-card and temporary attachments through AttachmentBase; the name and
        // description are validated before the store renames.
        if (AttachmentRules.RefuseRename(model.FileName, model.Description) is { } refusal)
            return Answer(refusal);
        await store.RenameAsync(attachment, model);
        return NoContent();
    }

    // Serving files.

    private ActionResult Serve(AttachmentBase attachment, bool inline)
    {
        // The row can exist after its file is gone, and that case is answered 404.
        if (!files.Exists(attachment.AttachmentId))
            return NotFound("Filen findes ikke længere.");
        // nosniff keeps the browser to the declared content type.
        Response.Headers.XContentTypeOptions = "nosniff";
        var path = files.PathOf(attachment.AttachmentId);
        var fileName = attachment.FileName + attachment.Extension;
        // Passing a download name makes the response an attachment disposition. Range processing
        // lets video and large files be fetched in parts.
        if (!inline)
            return PhysicalFile(path, store.ContentTypeOf(attachment), fileName, enableRangeProcessing: true);
        // For inline display the disposition is set by hand so that it still carries the file
        // name; SetHttpFileName also encodes non-ASCII names.
        var disposition = new ContentDispositionHeaderValue("inline");
        disposition.SetHttpFileName(fileName);
        Response.Headers.ContentDisposition = disposition.ToString();
        return PhysicalFile(path, store.ContentTypeOf(attachment), enableRangeProcessing: true);
    }

    /// <summary>
    /// The scaled copy kept for a picture (the picture itself where none could be made). Other types have none: the
    /// client draws their type's icon itself.
    /// </summary>
    private ActionResult ServeThumbnail(AttachmentBase attachment)
    {
        // Only image-type attachments have a thumbnail; other types are answered 404.
        if (store.ThumbnailTypeOf(attachment) != ThumbnailType.Image)
            return NotFound("Bilaget har intet miniaturebillede.");
        if (attachment.Thumbnail is { Length: > 0 } thumbnail)
        {
            Response.Headers.XContentTypeOptions = "nosniff";
            // The stored thumbnail's content type is worked out from its bytes.
            return File(thumbnail, Thumbnails.ContentType(thumbnail));
        }
        // An image without a stored thumbnail is served whole, inline.
        return Serve(attachment, inline: true);
    }

    /// <summary>
    /// Each refusal carries its own status code and message.
    /// </summary>
    private ObjectResult Answer(Refusal refusal) => StatusCode(refusal.StatusCode, refusal.Message);
}
