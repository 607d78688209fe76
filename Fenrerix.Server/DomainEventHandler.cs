using Fenrerix.Client.Pages.CaseFilePages;
using Fenrerix.Client.Shared;
using Fenrerix.Domain;
using Fenrerix.Domain.Core;
using Fenrerix.Domain.DomainEvents;
using Fenrerix.Server.Authentication;
using Fenrerix.Server.CaseFiles;
using Fenrerix.Server.Data;
using Microsoft.EntityFrameworkCore;

namespace Fenrerix.Server;

/// <summary>
/// Takes the domain events that the domain's DomainEventService dispatches: each gives a notification (and its mail) to
/// the users of the case whom it concerns (never to the user who acted), and a change of the case's cards works out its status messages
/// anew. Everything is only staged in the request's context; whoever dispatched the events saves after the dispatch.
/// </summary>
/// <remarks>
/// The client reads a notification's type only as the case page it links to (its NotificationTypeResolver), so a
/// notification takes the type that leads to the page of its case card, and the card's id where the page marks the card.
/// A page that no type leads to (letters, complaints) gives no type: the notification then belongs to the overview.
/// </remarks>
public class DomainEventHandler(
    ILogger<DomainEventHandler> logger,
    FenrerixDbContext db,
    ICaseFileRepository caseFileRepository,
    IUserRepository userRepository,
    INotificationRepository notifications,
    CaseFileMails mails,
    CurrentUser currentUser) : IDomainEventHandler
{
    private const int TextLength = 250;

    private static readonly Dictionary<string, NotificationType> TypeOfPage = Enum.GetValues<NotificationType>()
        .GroupBy(x => NotificationTypeResolver.GetPage(x))
        .ToDictionary(x => x.Key, x => x.First());

    public async Task HandleAsync(IDomainEvent domainEvent)
    {
        logger.LogInformation("Domain event {Event}", domainEvent.GetType().Name);
        switch (domainEvent)
        {
            case CreatingCaseFileEvent created:
                await CaseFileCreated(created.CaseFile.CaseFileId);
                break;
            case MessageAddedEvent added:
                await MessageAdded(added.Message);
                break;
            case LetterAddedEvent added:
                await LetterAdded(added.Letter);
                break;
            case AttachmentUploadedEvent uploaded:
                await AttachmentUploaded(uploaded.Attachment);
                break;
            case RepresentativeAcceptedEvent accepted:
                await RepresentativeAccepted(accepted.RepresentativeCaseCard);
                break;
            default:
                if (CaseCardChange(domainEvent) is { } cardChange)
                    await CaseCardChanged(cardChange.Card, cardChange.Change);
                break;
        }
    }

    /// <summary>
    /// The caseworkers of the lead insurance company for the event type.
    /// </summary>
    private async Task CaseFileCreated(Guid caseFileId)
    {
        var caseFile = await LoadCaseFile(caseFileId);
        if (caseFile == null)
            return;
        var text = caseFile.InjuredPartyName is { } name ? $"Ny sag er oprettet: {name}" : "Ny sag er oprettet";
        foreach (var (user, _) in (await Participants(caseFile)).Where(x => x.Role == CaseFileRole.Caseworker))
            await Notify(user, caseFile, text, PageType(CaseFilePageNames.Anmeldelse), null);
        new StatusMessageService(new StatusMessageRepository(db)).Refresh(caseFile);
    }

    /// <summary>
    /// The other participants who may read the card.
    /// </summary>
    private async Task CaseCardChanged(CaseCard card, string change)
    {
        var caseFile = await LoadCaseFile(card.CaseFileId);
        if (caseFile == null)
            return;
        var type = PageType(CaseFilePage(card.GetCaseCardType()));
        var entityId = type == null || change == "slettet" ? (Guid?)null : card.CaseCardId;
        var text = $"Sagskortet \"{Header(card)}\" er {change}";
        foreach (var (user, _) in (await Participants(caseFile)).Where(x => MayRead(card, x.Role)))
            await Notify(user, caseFile, text, type, entityId);
        new StatusMessageService(new StatusMessageRepository(db)).Refresh(caseFile);
    }

    /// <summary>
    /// The other participants of the conversation.
    /// </summary>
    private async Task MessageAdded(Message message)
    {
        var caseFile = await LoadCaseFile(message.CaseFileId);
        var conversation = message.Conversation
                           ?? await db.Conversations.SingleOrDefaultAsync(x => x.CaseFileId == message.CaseFileId && x.ConversationId == message.ConversationId);
        if (caseFile == null || conversation == null)
            return;
        var text = string.IsNullOrWhiteSpace(conversation.Subject) ? "Ny besked" : $"Ny besked i \"{conversation.Subject}\"";
        foreach (var (user, _) in (await Participants(caseFile))
                     .Where(x => x.User.UserId != message.UserId && conversation.ParticipantCaseFileRoles.HasFlag(x.Role)))
            await Notify(user, caseFile, text, PageType(CaseFilePageNames.Beskeder), conversation.ConversationId);
    }

    /// <summary>
    /// The participants who read letters: the caseworkers, the supervision and the injured party.
    /// </summary>
    private async Task LetterAdded(Letter letter)
    {
        var caseFile = await LoadCaseFile(letter.CaseFileId);
        if (caseFile == null)
            return;
        const CaseFileRole readers = CaseFileRole.Caseworker | CaseFileRole.SuperVisor | CaseFileRole.InjuredParty;
        foreach (var (user, _) in (await Participants(caseFile)).Where(x => readers.HasFlag(x.Role)))
            await Notify(user, caseFile, $"Nyt brev: {letter.Title}", PageType(CaseFilePageNames.Breve), null);
    }

    /// <summary>
    /// The other participants who may read the card the attachment belongs to.
    /// </summary>
    private async Task AttachmentUploaded(Attachment attachment)
    {
        var caseFile = await LoadCaseFile(attachment.CaseFileId);
        var card = caseFile?.CaseCards.FirstOrDefault(x => x.CaseCardId == attachment.CaseCardId);
        if (caseFile == null || card == null)
            return;
        var type = PageType(CaseFilePage(card.GetCaseCardType()));
        var text = $"Nyt bilag \"{attachment.FileName}\" på sagskortet \"{Header(card)}\"";
        foreach (var (user, _) in (await Participants(caseFile)).Where(x => MayRead(card, x.Role)))
            await Notify(user, caseFile, text, type, type == null ? null : card.CaseCardId);
    }

    /// <summary>
    /// The other participants who may read the representative's card.
    /// </summary>
    private async Task RepresentativeAccepted(RepresentativeCaseCard representative)
    {
        var caseFile = await LoadCaseFile(representative.CaseFileId);
        if (caseFile == null)
            return;
        var who = representative.User?.Name ?? representative.Email;
        var type = PageType(CaseFilePage(CaseCardType.Representative));
        foreach (var (user, _) in (await Participants(caseFile))
                     .Where(x => x.User.UserId != representative.UserId && MayRead(representative, x.Role)))
            await Notify(user, caseFile, $"Repræsentanten {who} har fået adgang til sagen", type, type == null ? null : representative.CaseCardId);
    }

    /// <summary>The notification, and its mail to the user.</summary>
    private async Task Notify(User user, CaseFile caseFile, string text, NotificationType? type, Guid? entityId)
    {
        text = text.Length > TextLength ? text[..(TextLength - 1)] + "…" : text;
        notifications.Add(user.UserId, caseFile.CaseFileId, text, type, entityId);
        await mails.SendNotificationAsync(user, caseFile, text, type, entityId);
    }

    /// <summary>
    /// The users with a role on the case file other than the user who acted: the users with roles (secretariat,
    /// supervision, caseworkers) and the users the case's cards name (local assessors, representatives, the injured
    /// party by CPR number or as the employee who filed), each with the role the case file gives them.
    /// </summary>
    private async Task<List<(User User, CaseFileRole Role)>> Participants(CaseFile caseFile)
    {
        var injuredParty = caseFile.InjuredPartyCaseCard;
        var named = caseFile.LocalAssessorCaseCards.Select(x => x.UserId)
            .Concat(caseFile.RepresentativeCaseCards.Where(x => x.UserId != null).Select(x => x.UserId!.Value))
            .Concat(injuredParty?.EmployeeUserId is { } employee ? [employee] : [])
            .ToList();
        var cpr = string.IsNullOrEmpty(injuredParty?.Cpr) ? null : injuredParty.Cpr;
        var candidates = await userRepository.GetUsersIncludingAllRoles()
            .Where(x => x.UserCompanyRoles.Any() || named.Contains(x.UserId) || (cpr != null && x.Cpr == cpr))
            .ToListAsync();
        return candidates
            .Where(x => x.UserId != currentUser.UserId)
            .Select(x => (User: x, Role: CaseFileService.DetermineUserRole(caseFile, x)))
            .Where(x => x.Role != CaseFileRole.None)
            .ToList();
    }

    /// <summary>
    /// The case file with all its cards and its declared loss event (the tracked one where the request has it).
    /// </summary>
    private Task<CaseFile?> LoadCaseFile(Guid caseFileId)
        => caseFileRepository.GetCaseFiles().SingleOrDefaultAsync(x => x.CaseFileId == caseFileId)!;

    /// <summary>
    /// A card change event (added, modified, deleted) with its card and the Danish word for the change.
    /// </summary>
    private static (CaseCard Card, string Change)? CaseCardChange(IDomainEvent domainEvent)
    {
        var type = domainEvent.GetType();
        if (!type.IsGenericType)
            return null;
        var definition = type.GetGenericTypeDefinition();
        var change = definition == typeof(CaseCardAddedEvent<>) ? "tilføjet"
            : definition == typeof(CaseCardModifiedEvent<>) ? "ændret"
            : definition == typeof(CaseCardDeletedEvent<>) ? "slettet"
            : null;
        return change == null ? null : ((CaseCard)type.GetProperty(nameof(CaseCardAddedEvent<CaseCard>.CaseCard))!.GetValue(domainEvent)!, change);
    }

    private static string CaseFilePage(CaseCardType caseCardType) => CaseCardTypeResolver.GetPage(caseCardType);

    private static NotificationType? PageType(string page) => TypeOfPage.TryGetValue(page, out var type) ? type : null;

    /// <summary>
    /// Whether the role may read the card; where the card's rule needs its case file, which a deleted card no longer has, no.
    /// </summary>
    private static bool MayRead(CaseCard card, CaseFileRole role)
    {
        try
        {
            return card.IsAuthorizedToRead(role);
        }
        catch (NullReferenceException)
        {
            return false;
        }
    }

    private static string Header(CaseCard card)
    {
        try
        {
            return card.CaseCardHeader;
        }
        catch (Exception e) when (e is NullReferenceException or InvalidOperationException)
        {
            return card.GetCaseCardType().GetDisplayName();
        }
    }
}
