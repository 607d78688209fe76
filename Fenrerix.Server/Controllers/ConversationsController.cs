/*
 * Serves the conversations of one case file. Every action first calls Access, which resolves the
 * signed-in user and that user's role on the case, or returns a 401, 404 or 403 refusal. Reading
 * needs a participant role or one of ReadAllRoles; replying needs a participant role. Creating a
 * conversation and posting a reply both go through AddMessage, which attaches the message and
 * enqueues a MessageAddedEvent. Both then call SaveAndDispatch, which saves before and after the
 * queued events are dispatched.
 */
using Fenrerix.Domain;
using Fenrerix.Domain.Core;
using Fenrerix.Domain.DomainEvents;
using Fenrerix.Models;
using Fenrerix.Server.Authentication;
using Fenrerix.Server.CaseFiles;
using Fenrerix.Server.Data;
using Fenrerix.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace Fenrerix.Server.Controllers;

/// <summary>
/// The conversations ("Beskeder") of a case file: started by the injured party, the caseworker or a local assessor to
/// chosen roles of the case; read by their participant roles and by the caseworkers and the supervision; answered by
/// their participant roles. Each new message becomes notifications for the other participants.
/// </summary>
/// <remarks>
/// Who reads a conversation follows Conversation.UserIsAuthorizedToRead: the participant roles plus Caseworker and
/// SuperVisor.
/// </remarks>
[ApiController]
[Authorize]
[Route("api/conversations/{caseFileId:guid}")]
public class ConversationsController(
    ICaseFileService caseFileService,
    IDomainEventService domainEventService,
    CurrentUser currentUser,
    FenrerixDbContext db) : ControllerBase
{
    /// <summary>The roles that start conversations and may be chosen as recipients.</summary>
    private const CaseFileRole ConversationRoles = CaseFileRole.InjuredParty | CaseFileRole.Caseworker | CaseFileRole.LocalAssessor;

    /// <summary>The roles that read every conversation of the case besides its participants.</summary>
    private const CaseFileRole ReadAllRoles = CaseFileRole.Caseworker | CaseFileRole.SuperVisor;

    /// <summary>
    /// Built once per controller instance over the same db context that AddMessage and
    /// SaveAndDispatch use.
    /// </summary>
    private readonly IConversationRepository _conversations = new ConversationRepository(db);

    [HttpPost]
    public async Task<ActionResult<Guid>> Create(Guid caseFileId, CreateConversationModel model)
    {
        var (user, role, refusal) = await Access(caseFileId);
        if (refusal != null)
            return refusal;
        // Access has already refused None, which HasFlag would accept for any constant; so only
        // InjuredParty, Caseworker and LocalAssessor pass, and e.g. SuperVisor is refused.
        if (!ConversationRoles.HasFlag(role))
            return Forbidden("Din rolle på sagen kan ikke starte en samtale.");
        // The starter's own role is taken out of the chosen recipients and put back as a
        // participant below. Choosing only one's own role therefore leaves None and is refused.
        // Example: a Caseworker choosing InjuredParty | Caseworker gets InjuredParty as
        // recipients.
        var recipients = (model.ParticipantCaseFileRoles ?? CaseFileRole.None) & ~role;
        if (recipients == CaseFileRole.None)
            return BadRequest("Der skal vælges mindst én modtager.");
        // A recipient bit outside ConversationRoles, such as SuperVisor or Administrator, rejects
        // the whole request rather than being dropped.
        if ((recipients & ~ConversationRoles) != CaseFileRole.None)
            return BadRequest("Modtagerne kan kun være skadelidte, sagsbehandler og taksator.");
        if (string.IsNullOrWhiteSpace(model.Subject))
            return BadRequest("Emnet skal angives.");
        if (string.IsNullOrWhiteSpace(model.Message))
            return BadRequest("Beskeden kan ikke være tom.");

        var conversation = new Conversation
        {
            CaseFileId = caseFileId,
            ConversationId = Guid.NewGuid(),
            Subject = model.Subject.Trim(),
            ParticipantCaseFileRoles = recipients | role
        };
        _conversations.Add(conversation);
        // The opening message is added before the save, so the conversation and its first message
        // are stored, and its event dispatched, by one SaveAndDispatch.
        AddMessage(conversation, user, role, model.Message);
        await SaveAndDispatch();
        return conversation.ConversationId;
    }

    [HttpGet]
    public async Task<ActionResult<IList<ConversationInfo>>> GetAll(Guid caseFileId)
    {
        var (_, role, refusal) = await Access(caseFileId);
        if (refusal != null)
            return refusal;
        // All of the case's conversations are loaded and then filtered by role in memory, because
        // MayRead is a C# method.
        var conversations = await _conversations.All.Where(x => x.CaseFileId == caseFileId).ToListAsync();
        return conversations
            .Where(x => MayRead(x, role))
            .OrderByDescending(x => x.Created)
            .Select(x => new ConversationInfo
            {
                ConversationId = x.ConversationId,
                Subject = x.Subject,
                Created = x.Created,
                ParticipantCaseFileRoles = x.ParticipantCaseFileRoles
            })
            .ToList();
    }

    [HttpGet("{conversationId:guid}")]
    public async Task<ActionResult<ConversationModel>> Get(Guid caseFileId, Guid conversationId)
    {
        var (_, role, refusal) = await Access(caseFileId);
        if (refusal != null)
            return refusal;
        var conversation = await _conversations.All
            .Include(x => x.Messages).ThenInclude(x => x.User)
            .SingleOrDefaultAsync(x => x.CaseFileId == caseFileId && x.ConversationId == conversationId);
        if (conversation == null)
            return NotFound("Samtalen findes ikke.");
        if (!MayRead(conversation, role))
            return Forbidden("Du har ikke adgang til samtalen.");
        return new ConversationModel
        {
            CaseFileId = conversation.CaseFileId,
            ConversationId = conversation.ConversationId,
            Subject = conversation.Subject,
            ParticipantCaseFileRoles = conversation.ParticipantCaseFileRoles,
            Created = conversation.Created,
            Messages = conversation.Messages.OrderBy(x => x.Created).Select(x => new MessageModel
            {
                CaseFileId = x.CaseFileId,
                ConversationId = x.ConversationId,
                MessageId = x.MessageId,
                UserId = x.UserId,
                UserName = x.User?.Name,
                CreatedByRole = x.CreatedByRole,
                Created = x.Created,
                Text = x.Text
            }).ToList()
        };
    }

    [HttpPost("{conversationId:guid}")]
    public async Task<IActionResult> PostMessage(Guid caseFileId, Guid conversationId, MessageModel model)
    {
        var (user, role, refusal) = await Access(caseFileId);
        if (refusal != null)
            return refusal;
        var conversation = await _conversations.All
            .SingleOrDefaultAsync(x => x.CaseFileId == caseFileId && x.ConversationId == conversationId);
        if (conversation == null)
            return NotFound("Samtalen findes ikke.");
        // Replying needs participation. A role that only reads through ReadAllRoles, such as a
        // Caseworker outside an InjuredParty | LocalAssessor conversation, gets the first message;
        // any other role gets the plain refusal.
        if (!conversation.ParticipantCaseFileRoles.HasFlag(role))
            return Forbidden(MayRead(conversation, role)
                ? "Du kan kun svare i samtaler, hvor din rolle deltager."
                : "Du har ikke adgang til samtalen.");
        if (string.IsNullOrWhiteSpace(model.Text))
            return BadRequest("Beskeden kan ikke være tom.");

        // The user is not null here, because Access returns a null user only together with a
        // refusal.
        AddMessage(conversation, user!, role, model.Text);
        await SaveAndDispatch();
        return NoContent();
    }

    /// <summary>The signed-in user and the user's role on the case, or the refusal (401, 404, 403).</summary>
    private async Task<(User User, CaseFileRole Role, ActionResult? Refusal)> Access(Guid caseFileId)
    {
        // A null user is returned only with a refusal, and every caller returns that refusal
        // before using the user.
        var user = await currentUser.GetUserAsync();
        if (user == null)
            return (null!, CaseFileRole.None, Unauthorized("Du skal være logget ind."));
        var caseFile = await caseFileService.GetCaseFileByIdAsync(caseFileId);
        if (caseFile == null)
            return (user, CaseFileRole.None, NotFound("Sagen findes ikke."));
        var role = CaseFileService.DetermineUserRole(caseFile, user);
        if (role == CaseFileRole.None)
            return (user, role, Forbidden("Du har ikke adgang til sagen."));
        return (user, role, null);
    }

    /// <summary>
    /// Participants read their own conversations, while Caseworker and SuperVisor read every one.
    /// Example: an InjuredParty | LocalAssessor conversation is readable by SuperVisor but not by
    /// Administrator, since participant roles come only from ConversationRoles.
    /// </summary>
    private static bool MayRead(Conversation conversation, CaseFileRole role)
        => role != CaseFileRole.None && (conversation.ParticipantCaseFileRoles.HasFlag(role) || ReadAllRoles.HasFlag(role));

    private void AddMessage(Conversation conversation, User user, CaseFileRole role, string text)
    {
        var message = new Message
        {
            CaseFileId = conversation.CaseFileId,
            ConversationId = conversation.ConversationId,
            Conversation = conversation,
            MessageId = Guid.NewGuid(),
            UserId = user.UserId,
            CreatedByRole = role,
            Text = text.Trim()
        };
        conversation.Messages.Add(message);
        db.Messages.Add(message);
        // The event is only queued here; its notifications are made when SaveAndDispatch calls
        // DispatchAllEvents after the first save.
        domainEventService.Enqueue(new MessageAddedEvent(message));
    }

    /// <summary>Saves, lets the domain events make their notifications, and saves those (as the creation of a case file does).</summary>
    private async Task SaveAndDispatch()
    {
        // The first save stores the new rows before the event handlers run; the second save stores
        // whatever the handlers added.
        await db.SaveChangesAsync();
        await domainEventService.DispatchAllEvents();
        await db.SaveChangesAsync();
    }

    /// <summary>
    /// Returns a 403 whose body carries the given Danish message, which the built-in Forbid result
    /// does not.
    /// </summary>
    private ObjectResult Forbidden(string message) => StatusCode(StatusCodes.Status403Forbidden, message);
}
