using Microsoft.AspNetCore.Components;
using Fenrerix.Models;

namespace Fenrerix.Client.Pages.CaseFilePages.Conversation;

/// <summary>
/// One message in a conversation; the user's own messages are placed to the right.
/// </summary>
public partial class ConversationEntry
{
    [Parameter]
    public MessageModel Message { get; set; }

    [Parameter]
    public bool OwnMessage { get; set; }
}
