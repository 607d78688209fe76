// Module of ConversationModal (imported as ./Pages/CaseFilePages/Conversation/ConversationModal.razor.js).

// Puts <select id="roles"> back on its hidden placeholder option ("Vælg modtager(e)") after a role was added.
export function setDefaultValue() {
    const select = document.getElementById('roles');
    if (!select) {
        return;
    }
    const placeholder = Array.from(select.options).find(o => o.hidden || o.value === '');
    if (placeholder) {
        placeholder.selected = true;
    } else {
        select.selectedIndex = -1;
    }
}
