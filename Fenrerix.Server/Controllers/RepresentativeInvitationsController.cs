using Fenrerix.Domain;
using Fenrerix.Domain.Core;
using Fenrerix.Domain.DomainEvents;
using Fenrerix.Server.Authentication;
using Fenrerix.Server.CaseFiles;
using Fenrerix.Server.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Fenrerix.Server.Controllers;

/// <summary>
/// The invitation of a representative of the injured party (a representative card, whose adding e-mails the link):
/// the secretariat or the caseworker sends it again with a new link, and the signed-in invitee accepts it and from
/// then on has the injured party's access to the case.
/// </summary>
[ApiController]
[Authorize]
[Route("api/Invitations/representative")]
public class RepresentativeInvitationsController(
    ICaseFileService caseFileService,
    ICurrentUserTransaction currentUserTransaction,
    IDomainEventService domainEventService,
    CurrentUser currentUser,
    FenrerixDbContext db) : ControllerBase
{
    /// <summary>A new link, e-mailed again; the old link no longer works.</summary>
    [HttpPost("{caseFileId:guid}/{representativeCardId:guid}/resend")]
    public async Task<IActionResult> Resend(Guid caseFileId, Guid representativeCardId)
    {
        var user = await currentUser.GetUserAsync();
        if (await caseFileService.GetCaseFileByIdAsync(caseFileId) is not { } caseFile)
            return NotFound("Sagen findes ikke.");
        var role = CaseFileService.DetermineUserRole(caseFile, user);
        if (role == CaseFileRole.None)
            return StatusCode(StatusCodes.Status403Forbidden, "Du har ikke adgang til sagen.");
        if (caseFile.RepresentativeCaseCards.SingleOrDefault(x => x.CaseCardId == representativeCardId) is not { } card)
            return NotFound("Repræsentanten findes ikke på sagen.");
        if (!card.IsAuthorizedToRead(role) || !card.IsAuthorizedToModify(role))
            return StatusCode(StatusCodes.Status403Forbidden, "Du må ikke sende invitationen igen.");
        if (caseFile.CaseClosed)
            return Conflict(CaseCardRules.CaseClosed);
        if (card.EmailInvitationStatus == EmailInvitationStatusType.AccessGranted)
            return Conflict("Repræsentanten har allerede taget imod invitationen.");

        RepresentativeInvitation.NewToken(card);
        await RepresentativeInvitation.SendAsync(HttpContext, caseFile.CaseFileNumber, card);
        card.LastChangeTransaction = await currentUserTransaction.CreateOrGetCurrentUserTransactionAsync();
        await db.SaveChangesAsync();
        return NoContent();
    }

    /// <summary>
    /// The signed-in user accepts the invitation with the link's token: the card names them, and they have the
    /// injured party's access to the case.
    /// </summary>
    [HttpPost("{caseFileNumber}/confirm")]
    public async Task<IActionResult> Confirm(string caseFileNumber, string? token)
    {
        var user = await currentUser.GetUserAsync();
        var caseFile = await caseFileService.GetCaseFileByCaseFileNumber(caseFileNumber);
        var card = string.IsNullOrEmpty(token)
            ? null
            : caseFile?.RepresentativeCaseCards.SingleOrDefault(x => x.EmailInvitationToken == token);
        if (card == null)
            return NotFound("Invitationen findes ikke. Brug linket i den nyeste e-mail med invitationen.");
        if (card.EmailInvitationStatus == EmailInvitationStatusType.AccessGranted)
            return card.UserId == user.UserId ? NoContent() : Conflict("Invitationen er allerede taget imod.");
        if (card.EmailInvitationStatus == EmailInvitationStatusType.TokenExpired)
            return BadRequest("Invitationen er udløbet. Bed sagsbehandleren om at sende den igen.");

        card.UserId = user.UserId;
        card.User = user;
        card.EmailInvitationStatus = EmailInvitationStatusType.AccessGranted;
        card.LastChangeTransaction = await currentUserTransaction.CreateOrGetCurrentUserTransactionAsync();
        domainEventService.Enqueue(new RepresentativeAcceptedEvent(card));
        await db.SaveChangesAsync();
        await domainEventService.DispatchAllEvents();
        await db.SaveChangesAsync();
        return NoContent();
    }
}
