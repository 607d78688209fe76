/*
 * Renders letter previews from card models and serves a case's stored letters as PDFs. Every
 * case-bound action starts in Load, which resolves the signed-in user, the case file and the
 * user's role on it, and returns a ready refusal when any of them is missing. LoadForReading adds
 * the LetterWriter.MayRead check. The preview actions all go through Preview, which reads the body
 * as the route's card model, checks MayWrite, renders with LetterWriter and stores the PDF under
 * the user's id. GetPreview then finds it only for that same user. Pdf sets the download or inline
 * header.
 */
using System.Text.Json;
using Fenrerix.Domain;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;
using Fenrerix.Server.Authentication;
using Fenrerix.Server.CaseFiles;
using Fenrerix.Server.Data;
using Fenrerix.Server.Letters;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace Fenrerix.Server.Controllers;

/// <summary>
/// The case's letters: previews of the letter a card will give (body = the card model as the client's form holds it;
/// answers the preview's id, the PDF then served inline for an hour to the same user), the stored letters of the case
/// and their PDFs. Previews for those who may add or change the card; letters for the caseworkers, the supervision and
/// the injured party (LetterWriter.MayRead).
/// </summary>
[ApiController]
[Authorize]
[Route("api/letters")]
public class LettersController(
    ICaseFileService caseFileService,
    CurrentUser currentUser,
    FenrerixDbContext db,
    IServiceProvider services,
    IOptions<JsonOptions> jsonOptions) : ControllerBase
{
    /// <summary>
    /// The model type is fixed by the route, not by anything in the body.
    /// </summary>
    [HttpPost("{caseFileId:guid}/previewInjuredPartyAssessmentHearing")]
    public Task<IActionResult> PreviewInjuredPartyAssessmentHearing(Guid caseFileId, [FromBody] JsonElement body)
        => Preview<InjuredPartyAssessmentHearingCaseCardModel>(caseFileId, body);

    /// <summary>
    /// The filing receipt is previewed from the caseworker card model.
    /// </summary>
    [HttpPost("{caseFileId:guid}/previewCaseFilingReceipt")]
    public Task<IActionResult> PreviewCaseFilingReceipt(Guid caseFileId, [FromBody] JsonElement body)
        => Preview<CaseworkerCaseCardModel>(caseFileId, body);

    [HttpPost("{caseFileId:guid}/previewCaseworkerAssessmentApproval")]
    public Task<IActionResult> PreviewCaseworkerAssessmentApproval(Guid caseFileId, [FromBody] JsonElement body)
        => Preview<CaseWorkerAssessmentApprovalCaseCardModel>(caseFileId, body);

    [HttpPost("{caseFileId:guid}/previewReimbursement")]
    public Task<IActionResult> PreviewReimbursement(Guid caseFileId, [FromBody] JsonElement body)
        => Preview<ReimburseCaseCardModel>(caseFileId, body);

    [HttpPost("{caseFileId:guid}/previewCaseCompletion")]
    public Task<IActionResult> PreviewCaseCompletion(Guid caseFileId, [FromBody] JsonElement body)
        => Preview<CaseCompletionCaseCardModel>(caseFileId, body);

    /// <summary>
    /// No case id is needed here, because LetterWriter.PreviewFile finds the file only for the same
    /// user id.
    /// </summary>
    [HttpGet("preview/{previewId:guid}/{inline:bool}")]
    public async Task<IActionResult> GetPreview(Guid previewId, bool inline)
    {
        if (await currentUser.GetUserAsync() is not { } user)
            return Unauthorized();
        // Null when no preview exists for this id and user.
        if (LetterWriter.PreviewFile(previewId, user.UserId) is not { } path)
            return NotFound("Forhåndsvisningen findes ikke længere. Dan den igen.");
        return Pdf(await System.IO.File.ReadAllBytesAsync(path), "Forhåndsvisning.pdf", inline);
    }

    [HttpGet("{caseFileId:guid}")]
    public async Task<IActionResult> GetLetters(Guid caseFileId)
    {
        // Only the refusal matters here; the case itself is not used.
        var (_, refusal) = await LoadForReading(caseFileId);
        if (refusal != null)
            return refusal;
        var letters = await db.Letters.Where(x => x.CaseFileId == caseFileId).ToListAsync();
        // The letters are sorted newest first in memory after loading.
        return new JsonResult(letters.OrderByDescending(x => x.CreationDateTime).Select(x => new LetterModel
        {
            CaseFileId = x.CaseFileId, LetterId = x.LetterId, PdfId = x.PdfId, Title = x.Title,
            CreationDateTime = x.CreationDateTime, TemplateType = x.TemplateType
        }).ToList());
    }

    [HttpGet("{caseFileId:guid}/{letterId:guid}/{inline:bool}")]
    public async Task<IActionResult> GetLetter(Guid caseFileId, Guid letterId, bool inline)
    {
        var (_, refusal) = await LoadForReading(caseFileId);
        if (refusal != null)
            return refusal;
        // The letter must belong to the case in the route, so a letter id from another case gives
        // 404 even when this case is readable.
        var letter = await db.Letters.SingleOrDefaultAsync(x => x.CaseFileId == caseFileId && x.LetterId == letterId);
        // A stored row whose file is missing from disk also gives 404.
        var path = letter == null ? null : Writer.PathOf(letter);
        if (letter == null || !System.IO.File.Exists(path))
            return NotFound("Brevet findes ikke på sagen.");
        return Pdf(await System.IO.File.ReadAllBytesAsync(path!), letter.Title + ".pdf", inline);
    }

    /// <summary>
    /// Resolved from the container, or constructed with its arguments taken from it, on each
    /// access.
    /// </summary>
    private LetterWriter Writer => ActivatorUtilities.GetServiceOrCreateInstance<LetterWriter>(services);

    private async Task<IActionResult> Preview<TModel>(Guid caseFileId, JsonElement body) where TModel : CaseCardModel
    {
        var (caseFile, role, user, refusal) = await Load(caseFileId);
        if (refusal != null)
            return refusal;
        TModel? model = null;
        try
        {
            // Malformed JSON is swallowed, so bad JSON and a literal null body both end in the
            // same 400.
            model = body.Deserialize<TModel>(jsonOptions.Value.JsonSerializerOptions);
        }
        catch (JsonException)
        {
        }
        if (model == null)
            return BadRequest("Forespørgslen kunne ikke læses.");
        if (!await MayWrite(caseFile!, model, role))
            return Forbidden("Du må ikke danne dette brev.");
        // Render gives null when no template exists for the model.
        if (await Writer.Render(caseFile!, model, user!.GetUserName()) is not { } letter)
            return NotFound("Brevskabelonen findes ikke.");
        // The answer is the preview id that GetPreview takes.
        return new JsonResult(LetterWriter.SavePreview(letter.Pdf, user.UserId));
    }

    /// <summary>Whoever may change the card the letter comes from, or add it when it is new.</summary>
    private async Task<bool> MayWrite(CaseFile caseFile, CaseCardModel model, CaseFileRole role)
    {
        try
        {
            // A non-empty card id found on the case uses the modify rule. An empty or unknown id
            // is treated as a new card and checked with the add rule.
            if (caseFile.CaseCards.FirstOrDefault(x => x.CaseCardId == model.CaseCardId && model.CaseCardId != Guid.Empty) is { } card)
                return card.IsAuthorizedToModify(role);
            return await CaseCardTypes.IsAuthorizedToAdd(model.ToCaseCard(caseFile.CaseFileId), role);
        }
        catch (Exception e) when (e is InvalidOperationException or NullReferenceException)
        {
            // When the card cannot be built from the model, or checking it fails on missing data,
            // only caseworkers are allowed.
            return role == CaseFileRole.Caseworker;
        }
    }

    private async Task<(CaseFile? CaseFile, IActionResult? Refusal)> LoadForReading(Guid caseFileId)
    {
        var (caseFile, role, _, refusal) = await Load(caseFileId);
        // MayRead is checked only after Load has succeeded, so a missing case or a missing user
        // keeps its own refusal.
        if (refusal == null && !LetterWriter.MayRead(role))
            refusal = Forbidden("Du har ikke adgang til sagens breve.");
        return (caseFile, refusal);
    }

    private async Task<(CaseFile? CaseFile, CaseFileRole Role, User? User, ObjectResult? Refusal)> Load(Guid caseFileId)
    {
        var user = await currentUser.GetUserAsync();
        if (user == null)
            return (null, CaseFileRole.None, null, Unauthorized());
        var caseFile = await caseFileService.GetCaseFileByIdAsync(caseFileId);
        if (caseFile == null)
            return (null, CaseFileRole.None, user, NotFound("Sagen findes ikke."));
        // CaseFileRole.None means the user has no relation to the case, and then nothing in this
        // controller is allowed.
        var role = CaseFileService.DetermineUserRole(caseFile, user);
        if (role == CaseFileRole.None)
            return (null, role, user, Forbidden("Du har ikke adgang til sagen."));
        return (caseFile, role, user, null);
    }

    private FileContentResult Pdf(byte[] pdf, string fileName, bool inline)
    {
        // Characters the platform forbids in file names are removed; for example, "Afgørelse 1/2"
        // becomes "Afgørelse 12".
        var name = string.Concat(fileName.Split(Path.GetInvalidFileNameChars()));
        var disposition = new Microsoft.Net.Http.Headers.ContentDispositionHeaderValue(inline ? "inline" : "attachment");
        // SetHttpFileName also writes the encoded filename* form, so letters such as "ø" survive
        // in the downloaded name.
        disposition.SetHttpFileName(name);
        Response.Headers.ContentDisposition = disposition.ToString();
        return File(pdf, "application/pdf");
    }

    /// <summary>
    /// Hides ControllerBase.Unauthorized so the refusal carries a message and fits Load's
    /// ObjectResult slot.
    /// </summary>
    private new ObjectResult Unauthorized() => StatusCode(StatusCodes.Status401Unauthorized, "Du skal være logget ind.");

    private ObjectResult Forbidden(string message) => StatusCode(StatusCodes.Status403Forbidden, message);
}
