// Module of InternalNotesDisplayCard (imported as ./CaseCards/InternalNotesDisplayCard.razor.js).

// True when the element's content is taller or wider than its box (drives "vis mere").
export function isOverflown(element) {
    if (!element) {
        return false;
    }
    return element.scrollHeight > element.clientHeight || element.scrollWidth > element.clientWidth;
}
