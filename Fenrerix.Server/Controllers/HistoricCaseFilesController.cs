/*
 * Answers a case file's card history through CaseCardHistory: the timeline of all its cards or of
 * one card, and the whole case file as it was at a UTC tick value. Every action first runs Load,
 * which turns a missing user, a missing case file or no case-file role into 401, 404 or 403;
 * otherwise it yields the case file and the role. The timeline keeps only the versions IsReadable
 * lets through. IsReadable rebuilds each version as a card and asks that card whether the role may
 * read it. The timeline also adds an entry for each attachment change on those cards. Entries
 * carry UTC ticks, the same values AsOf takes back.
 */
using Fenrerix.Domain;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;
using Fenrerix.Server.Authentication;
using Fenrerix.Server.CaseFiles;
using Fenrerix.Server.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace Fenrerix.Server.Controllers;

/// <summary>
/// The history of a case file's cards: the timeline of the versions of all its cards or of one (with the changes of their
/// attachments), newest first, and the case file as it was at a point in time ("Vis version"). Only the cards the user's
/// case-file role may read.
/// </summary>
[ApiController]
[Authorize]
[Route("api/HistoricCaseFiles/{caseFileId:guid}")]
public class HistoricCaseFilesController(ICaseFileService caseFileService, CurrentUser currentUser, FenrerixDbContext db) : ControllerBase
{
    /// <summary>
    /// A new CaseCardHistory over the same context is made on each use.
    /// </summary>
    private CaseCardHistory History => new(db);

    [HttpGet]
    public async Task<ActionResult<IEnumerable<TimelineEntryModel>>> Timeline(Guid caseFileId)
    {
        var (caseFile, role, refusal) = await Load(caseFileId);
        if (refusal != null)
            return refusal;
        return await TimelineOf(caseFile!, role, await History.VersionsAsync(caseFileId));
    }

    [HttpGet("{caseCardId:guid}")]
    public async Task<ActionResult<IEnumerable<TimelineEntryModel>>> CardTimeline(Guid caseFileId, Guid caseCardId)
    {
        var (caseFile, role, refusal) = await Load(caseFileId);
        if (refusal != null)
            return refusal;
        var versions = await History.VersionsAsync(caseFileId, caseCardId);
        // No versions at all gives 404. Versions that exist but give no entries give 403 below.
        // Attachment entries arise only for cards with a readable version, so the entries are
        // empty exactly when no version is readable.
        if (versions.Count == 0)
            return NotFound("Kortet findes ikke på sagen.");
        var entries = await TimelineOf(caseFile!, role, versions);
        if (entries.Count == 0)
            return StatusCode(StatusCodes.Status403Forbidden, "Du har ikke adgang til dette kort.");
        return entries;
    }

    /// <summary>The case file with its cards as they were at the time (UTC ticks).</summary>
    [HttpGet("{utcPointInTime:long}")]
    public async Task<ActionResult<CaseFileModel>> AsOf(Guid caseFileId, long utcPointInTime)
    {
        // The role comes from the case file as it is now, and is applied to the historic model.
        var (_, role, refusal) = await Load(caseFileId);
        if (refusal != null)
            return refusal;
        // new DateTime throws for ticks outside its range, below zero or beyond MaxValue, so such
        // values are refused here as 400.
        if (utcPointInTime < DateTime.MinValue.Ticks || utcPointInTime > DateTime.MaxValue.Ticks)
            return BadRequest("Tidspunktet er ugyldigt.");
        var caseFile = await History.CaseFileAsOfAsync(caseFileId, new DateTime(utcPointInTime, DateTimeKind.Utc));
        if (caseFile == null)
            return NotFound("Sagen findes ikke.");
        return caseFile.ToModel(role);
    }

    /// <summary>The versions the role may read, and the changes of their cards' attachments.</summary>
    private async Task<List<TimelineEntryModel>> TimelineOf(CaseFile caseFile, CaseFileRole role, List<CaseCardVersion> versions)
    {
        var readable = versions.Where(x => IsReadable(x, caseFile, role)).ToList();
        // The newest readable version of each card, by PeriodStart, supplies the card type and
        // header for that card's attachment entries.
        var latest = readable.GroupBy(x => x.CaseCardId).ToDictionary(x => x.Key, x => x.MaxBy(v => v.PeriodStart)!);
        var cardIds = latest.Keys.ToList();
        // Attachment versions are fetched only for cards in latest, so the lookup into latest
        // below always finds the card.
        var attachmentVersions = await db.AttachmentVersions.AsNoTracking().Where(x => cardIds.Contains(x.CaseCardId)).ToListAsync();
        // The names cover the transactions of both card versions and attachment versions.
        var names = await History.UserNamesAsync(readable.Select(x => x.UserTransactionId).Concat(attachmentVersions.Select(x => x.UserTransactionId)));
        // Card versions and attachment changes merge into one list, newest tick first. Each
        // attachment's PeriodStart is marked as UTC without shifting its value. Its description is
        // the card header, a dash and the file name.
        return readable.Select(x => Entry(x, x.TimelineEntryType, x.UtcPeriodStart, x.UserTransactionId, HeaderOf(x)))
            .Concat(attachmentVersions.Select(x => Entry(latest[x.CaseCardId], TimelineEntryType.AttachmentChanged,
                DateTime.SpecifyKind(x.PeriodStart, DateTimeKind.Utc), x.UserTransactionId, $"{HeaderOf(latest[x.CaseCardId])} – {x.FileName}")))
            .OrderByDescending(x => x.UtcPointInTime)
            .ToList();

        // ChangedByUser stays null when there is no transaction id, or when the name lookup has no
        // entry for it.
        TimelineEntryModel Entry(CaseCardVersion card, TimelineEntryType type, DateTime utc, Guid? userTransactionId, string description) => new()
        {
            CaseFileId = card.CaseFileId,
            CaseCardId = card.CaseCardId,
            CaseCardType = card.CaseCardType,
            TimelineEntryType = type,
            ChangedDate = new DateTimeOffset(utc),
            UtcPointInTime = utc.Ticks,
            ChangedByUser = userTransactionId is { } id ? names.GetValueOrDefault(id) : null,
            Description = description
        };
        // A version without its own header falls back to its card type's display name.
        static string HeaderOf(CaseCardVersion version) => version.Header ?? version.CaseCardType.GetDisplayName();
    }

    /// <summary>Whether the role may read the card as that version holds it.</summary>
    private bool IsReadable(CaseCardVersion version, CaseFile caseFile, CaseFileRole role)
    {
        try
        {
            // A version that throws NullReferenceException or InvalidOperationException while
            // being rebuilt or checked counts as unreadable. It drops out instead of failing the
            // whole timeline.
            var card = CaseCardSnapshot.Read(db, version);
            // The snapshot is attached to the current case file so the read check can reach it.
            card.CaseFile = caseFile;
            return card.IsAuthorizedToRead(role);
        }
        catch (Exception e) when (e is NullReferenceException or InvalidOperationException)
        {
            return false;
        }
    }

    private async Task<(CaseFile? CaseFile, CaseFileRole Role, ObjectResult? Refusal)> Load(Guid caseFileId)
    {
        var user = await currentUser.GetUserAsync();
        if (user == null)
            return (null, CaseFileRole.None, StatusCode(StatusCodes.Status401Unauthorized, "Du skal være logget ind."));
        var caseFile = await caseFileService.GetCaseFileByIdAsync(caseFileId);
        if (caseFile == null)
            return (null, CaseFileRole.None, NotFound("Sagen findes ikke."));
        var role = CaseFileService.DetermineUserRole(caseFile, user);
        if (role == CaseFileRole.None)
            return (null, role, StatusCode(StatusCodes.Status403Forbidden, "Du har ikke adgang til sagen."));
        // When the refusal is null the case file is never null, which the callers' ! relies on.
        return (caseFile, role, null);
    }
}
