// Module of LiveSearchBar (imported as ./Shared/Search/LiveSearchBar/LiveSearchBar.razor.js).

function report(hasFocus) {
    DotNet.invokeMethodAsync('Fenrerix.Client', 'SetFocusStatus', hasFocus);
}

// Tells the search bar whether focus is inside #outerDivId (the input #search-input or a result button),
// so the result list stays open while focus moves between the input and the results.
export function addEventListeners() {
    const outer = document.getElementById('outerDivId');
    if (!outer || outer.__fenrerixFocusTracking) {
        return;
    }
    outer.__fenrerixFocusTracking = true;

    outer.addEventListener('focusin', () => report(true));
    outer.addEventListener('focusout', e => {
        // relatedTarget is where focus goes; still inside (e.g. a result button) = still focused.
        if (!outer.contains(e.relatedTarget)) {
            report(false);
        }
    });
    // Clicking a result must not take focus from the input first (browsers that do not focus buttons on click
    // would close the list before the click lands).
    outer.addEventListener('mousedown', e => {
        if (e.target instanceof Element && e.target.closest('.live-result button')) {
            e.preventDefault();
        }
    });

    if (document.activeElement && outer.contains(document.activeElement)) {
        report(true);
    }
}
