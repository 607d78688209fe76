/*
 * Shows one conversation of a case file, loaded through IConversationService by the case file id
 * and the ConversationId route value, and lets the user post a new message to it. The conversation
 * is fetched on initialization, and OnParametersSetAsync fetches it again only when the route id
 * differs from the cached _conversationId. Each fetch is followed by ResetMessage, which needs a
 * loaded conversation. After every parameter set, notifications under the "beskeder" key that
 * point at this conversation are marked read, and after each render a JavaScript module scrolls
 * the view to the bottom.
 */
using Blazored.SessionStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Fenrerix.Client.Services;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Shared;

namespace Fenrerix.Client.Pages.CaseFilePages.Conversation;

[Layout(typeof(CaseFileLayout))]
[Route("/sager/{CaseFileNumber}/beskeder/{ConversationId:guid}")]
public partial class ConversationPage : CaseFilePageBase
{
    [Inject] private IJSRuntime JSRuntime { get; set; }

    [Inject] private INotificationService NotificationService { get; set; }

    protected override string PageName => "NOT_USED";

    private ConversationModel _conversation { get; set; }
    [Inject] private IConversationService ConversationService { get; set; }

    private MessageModel _message { get; set; }

    [Parameter] public Guid ConversationId { get; set; }

    private Guid? _conversationId;

    private IJSObjectReference Module;

    protected override async Task OnInitializedAsync()
    {
        // Caching the id here lets the following OnParametersSetAsync call skip a second fetch of
        // the same conversation.
        _conversationId = ConversationId;
        await base.OnInitializedAsync();
        _conversation = await ConversationService.GetConversation(CaseFile.CaseFileId, ConversationId);
        ResetMessage();
    }
    
    protected override async Task OnParametersSetAsync()
    {
        await base.OnParametersSetAsync();
        if (_conversationId == null || _conversationId != ConversationId)
        {
            _conversationId = ConversationId;
            _conversation = await ConversationService.GetConversation(CaseFile.CaseFileId, ConversationId);
            ResetMessage();
        }

        await MarkNotificationsAsRead();
    }

    private async Task MarkNotificationsAsRead()
    {
        if (PageNotificationsDict.TryGetValue("beskeder", out var notifications))
        {
            // The matches are copied with ToList first because the loop removes them from the same
            // list, and removing items while enumerating that list would throw.
            var notificationsToRemove = notifications.Where(x => x.EntityId == ConversationId).ToList();
            foreach (var notification in notificationsToRemove)
            {
                await NotificationService.MarkAsRead(notification.NotificationId);
                PageNotificationsDict["beskeder"].Remove(notification);
            }

            // Case file notifications are recomputed only when at least one notification was
            // removed.
            if (notificationsToRemove.Count > 0) SetCaseFileNotifications();
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The module is imported once, on the first render, and ScrollToBottom depends on it, so
        // the import has to come first.
        if (firstRender) Module = await JSRuntime.InvokeAsync<IJSObjectReference>("import", "./Pages/CaseFilePages/Conversation/ConversationPage.razor.js");

        // Scrolling is skipped until a conversation has been loaded.
        if (_conversation != null) await ScrollToBottom();

        await base.OnAfterRenderAsync(firstRender);
    }

    private async Task ScrollToBottom()
    {
        await Module.InvokeVoidAsync("scrollToBottom");
    }

    private async Task AddNew()
    {
        if (_message != null)
            await ConversationService.PostMessage(CaseFile.CaseFileId, ConversationId, _message);

        ResetMessage();
        // The conversation is reloaded so that the posted message is shown.
        _conversation = await ConversationService.GetConversation(CaseFile.CaseFileId, ConversationId);
        await ScrollToBottom();
    }

    private void ResetMessage()
    {
        // Binds the new message to the loaded conversation; this throws if _conversation is null
        // or its ConversationId has no value.
        _message = new MessageModel { CaseFileId = _conversation.CaseFileId, ConversationId = _conversation!.ConversationId!.Value };
    }
}
