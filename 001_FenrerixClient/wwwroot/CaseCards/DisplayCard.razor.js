// Module of DisplayCard (imported as ./CaseCards/DisplayCard.razor.js).

// Toggles the Bootstrap collapse on #id (the card body, "_<CaseCardId>child").
export function toggleCollapse(id) {
    const element = document.getElementById(id);
    if (element) {
        bootstrap.Collapse.getOrCreateInstance(element, { toggle: false }).toggle();
    }
}
