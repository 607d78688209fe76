/*
 * Exercises the conversation endpoints from the client side: each test files a fresh case through
 * the shared server fixture, then drives ConversationService and NotificationService with the
 * citizen's and the caseworker's signed-in HttpClients. The tests check who is listed on a thread,
 * who is notified, how reading a notification and replying moves notifications between the
 * parties, and which requests are refused with which status. The last test renders
 * ConversationPage in bUnit against the same server, using the citizen's client, to check that new
 * parameters load another thread. One server and database serve the whole class, so each test
 * stays apart by working only on the cases it files itself.
 */
using System.Net;
using System.Net.Http.Json;
using Bunit;
using Fenrerix.Client.Pages.CaseFilePages.Conversation;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared;
using Fenrerix.Domain;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;
using Fenrerix.Server.Data;
using Fenrerix.Shared;
using Microsoft.Extensions.DependencyInjection;

namespace Fenrerix.Tests;

/// <summary>
/// The conversations of a case file through the client's own ConversationService against the real server: the injured
/// party writes to the caseworker of the lead insurance company, who reads and answers.
/// </summary>
public class ConversationTests : IClassFixture<FenrerixServer>
{
    private readonly FenrerixServer _server;

    public ConversationTests(FenrerixServer server) => _server = server;

    [Fact]
    public async Task The_citizen_starts_a_thread_to_the_caseworker_who_lists_it_with_an_unread_notification()
    {
        var c = await NewCase();
        var id = await new ConversationService(c.Citizen).CreateConversation(new()
        {
            CaseFileId = c.Id, ParticipantCaseFileRoles = CaseFileRole.Caseworker, Subject = "Kælderen", Message = "Hvornår kommer taksatoren?"
        });

        var listed = Assert.Single(await new ConversationService(c.Caseworker).GetConversations(c.Id));
        Assert.Equal(id, listed.ConversationId);
        Assert.Equal("Kælderen", listed.Subject);
        // The thread was asked for with the caseworker role only, yet it lists the injured party
        // too, because the creator's own role is added to the participants.
        Assert.Equal(CaseFileRole.InjuredParty | CaseFileRole.Caseworker, listed.ParticipantCaseFileRoles);
        // Only the local calendar date of Created is compared, since the exact creation time is
        // not known to the test.
        Assert.Equal(DateTimeOffset.Now.Date, listed.Created.Date);
        // The notification points at the conversation through EntityId, and its type resolves to
        // the messages page.
        var notification = Assert.Single((await new NotificationService(c.Caseworker).GetCaseFileNotifications(c.Id))!);
        Assert.Equal(id, notification.EntityId);
        Assert.Equal("beskeder", NotificationTypeResolver.GetPage(notification.NotificationType));
        // The creator sees the thread in the list too, but gets no notification for a message of
        // their own.
        Assert.Single(await new ConversationService(c.Citizen).GetConversations(c.Id));
        Assert.Empty((await new NotificationService(c.Citizen).GetCaseFileNotifications(c.Id))!);
    }

    [Fact]
    public async Task The_caseworker_reads_and_replies_and_the_citizen_sees_the_reply()
    {
        var c = await NewCase();
        var id = await new ConversationService(c.Citizen).CreateConversation(new()
        {
            CaseFileId = c.Id, ParticipantCaseFileRoles = CaseFileRole.Caseworker, Subject = "Kælderen", Message = "Hvornår kommer taksatoren?"
        });

        var caseworker = new ConversationService(c.Caseworker);
        var thread = await caseworker.GetConversation(c.Id, id);
        var first = Assert.Single(thread.Messages);
        Assert.Equal(("Hvornår kommer taksatoren?", "Karen Skadelidt", CaseFileRole.InjuredParty), (first.Text, first.UserName, first.CreatedByRole));
        var notifications = new NotificationService(c.Caseworker);
        // The caseworker marks the notification read before replying, which is why the
        // caseworker's list is empty at the end while the citizen now holds one notification for
        // the reply.
        await notifications.MarkAsRead(Assert.Single((await notifications.GetCaseFileNotifications(c.Id))!).NotificationId);
        await caseworker.PostMessage(c.Id, id, new MessageModel { CaseFileId = c.Id, ConversationId = id, Text = "På torsdag." });

        var seen = await new ConversationService(c.Citizen).GetConversation(c.Id, id);
        // Messages come back in the order they were posted, oldest first, so index 1 is the reply.
        Assert.Equal(["Hvornår kommer taksatoren?", "På torsdag."], seen.Messages.Select(x => x.Text));
        Assert.Equal(("Ida Sagsbehandler", CaseFileRole.Caseworker), (seen.Messages[1].UserName, seen.Messages[1].CreatedByRole));
        Assert.Equal(id, Assert.Single((await new NotificationService(c.Citizen).GetCaseFileNotifications(c.Id))!).EntityId);
        Assert.Empty((await notifications.GetCaseFileNotifications(c.Id))!);
    }

    [Fact]
    public async Task A_user_of_another_case_and_a_role_outside_the_thread_are_refused()
    {
        var c = await NewCase();
        var other = await NewCase();
        var id = await new ConversationService(c.Citizen).CreateConversation(new()
        {
            CaseFileId = c.Id, ParticipantCaseFileRoles = CaseFileRole.Caseworker, Subject = "Kælderen", Message = "Hej"
        });

        var stranger = new ConversationService(other.Citizen);
        // A citizen of another case gets 403 for the case as a whole, before any thread is looked
        // up.
        await Refused(HttpStatusCode.Forbidden, () => stranger.GetConversations(c.Id));
        await Refused(HttpStatusCode.Forbidden, () => stranger.GetConversation(c.Id, id));
        await Refused(HttpStatusCode.Forbidden, () => stranger.PostMessage(c.Id, id, new MessageModel { Text = "Hej" }), "adgang til sagen");
        // A participant asking for an unknown conversation id gets 404, not 403.
        await Refused(HttpStatusCode.NotFound, () => new ConversationService(c.Citizen).GetConversation(c.Id, Guid.NewGuid()));

        // This thread is between the caseworker and the local assessor, so the injured party is
        // not a participant: it is left out of the citizen's list, and asking for it directly
        // gives 403.
        var internalId = await new ConversationService(c.Caseworker).CreateConversation(new()
        {
            CaseFileId = c.Id, ParticipantCaseFileRoles = CaseFileRole.LocalAssessor, Subject = "Taksering", Message = "Kan du tage sagen?"
        });
        Assert.DoesNotContain(await new ConversationService(c.Citizen).GetConversations(c.Id), x => x.ConversationId == internalId);
        await Refused(HttpStatusCode.Forbidden, () => new ConversationService(c.Citizen).GetConversation(c.Id, internalId));
    }

    [Fact]
    public async Task The_conversation_page_shows_a_thread_of_another_case_file_it_is_moved_to()
    {
        var first = await NewCase();
        // The second case is filed by the same citizen, so that the citizen's client may write in
        // both case files.
        var second = await _server.FileCase(first);
        var ids = new List<Guid>();
        // One thread per case file, each with the case number in its subject, so the rendered
        // markup shows which thread is loaded.
        foreach (var c in new[] { first, second })
            ids.Add(await new ConversationService(first.Citizen).CreateConversation(new()
            {
                CaseFileId = c.Id, ParticipantCaseFileRoles = CaseFileRole.Caseworker, Subject = $"Emne {c.Number}", Message = "Hej"
            }));

        using var context = new BunitContext();
        context.JSInterop.Mode = JSRuntimeMode.Loose;
        context.AddAuthorization().SetAuthorized("Karen Skadelidt");
        // The citizen's signed-in HttpClient is registered as the singleton that the client
        // services receive, so the page calls the server as that citizen.
        context.Services.AddSingleton(first.Citizen);
        // The named client sends its requests to the in-memory test server through the handler the
        // server provides.
        context.Services.AddHttpClient("InstructionsClient", x => x.BaseAddress = _server.ClientOptions.BaseAddress)
            .ConfigurePrimaryHttpMessageHandler(() => _server.Server.CreateHandler());
        context.Services.AddScoped<Client.Services.ICaseFileService, CaseFileService>().AddScoped<IConversationService, ConversationService>()
            .AddScoped<INotificationService, NotificationService>().AddScoped<IInstructionsService, InstructionsService>()
            .AddScoped<IClientStatusMessageService, ClientStatusMessageService>().AddScoped<ClientStatusMessages>();

        var page = context.Render<ConversationPage>(p => p.Add(x => x.CaseFileNumber, first.Number).Add(x => x.ConversationId, ids[0]));
        page.WaitForAssertion(() => Assert.Contains($"Emne {first.Number}", page.Markup));
        // The same component instance is rendered again with the other case file and thread; the
        // assertion passes only if the page loads the new thread rather than keeping the first.
        page.Render(p => p.Add(x => x.CaseFileNumber, second.Number).Add(x => x.ConversationId, ids[1]));
        page.WaitForAssertion(() => Assert.Contains($"Emne {second.Number}", page.Markup));
    }

    /// <summary>
    /// Each call makes a new company, loss event, citizen and caseworker.
    /// </summary>
    private Task<FenrerixServer.FiledCase> NewCase() => _server.FileCase();

    /// <summary>
    /// ThrowsAnyAsync also accepts exceptions derived from HttpRequestException. The status must
    /// match exactly, and when a message is given it only has to appear somewhere in the exception
    /// text.
    /// </summary>
    private static async Task Refused(HttpStatusCode status, Func<Task> call, string? message = null)
    {
        var refused = await Assert.ThrowsAnyAsync<HttpRequestException>(call);
        Assert.Equal(status, refused.StatusCode);
        if (message != null)
            Assert.Contains(message, refused.Message);
    }
}
