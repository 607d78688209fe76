// Module of ConversationPage (imported as ./Pages/CaseFilePages/Conversation/ConversationPage.razor.js).

// Scrolls the message list (#messageContainer) and the page to the newest message.
export function scrollToBottom() {
    const container = document.getElementById('messageContainer');
    if (!container) {
        return;
    }
    container.scrollTop = container.scrollHeight;
    const last = container.lastElementChild;
    if (last) {
        last.scrollIntoView({ block: 'end' });
    }
}
