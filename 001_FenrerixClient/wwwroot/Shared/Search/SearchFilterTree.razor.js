// Module of SearchFilterTree (imported as ./Shared/Search/SearchFilterTree.razor.js).

let listening = false;

// Tree checkboxes are reachable with Tab while their filter panel is open, and skipped while it is collapsed;
// kept up to date as Bootstrap opens and closes the panels.
export function updateTabIndexes() {
    document.querySelectorAll('.node input[type="checkbox"]').forEach(checkbox => {
        checkbox.tabIndex = checkbox.closest('.collapse:not(.show)') ? -1 : 0;
    });
    if (!listening) {
        listening = true;
        document.addEventListener('shown.bs.collapse', updateTabIndexes);
        document.addEventListener('hidden.bs.collapse', updateTabIndexes);
    }
}

// Shows a parent checkbox as partly checked when only some of its children are checked.
export function setIndeterminateToCheckbox(id, indeterminate) {
    const checkbox = document.getElementById(id);
    if (checkbox) {
        checkbox.indeterminate = indeterminate;
    }
}
