// Global functions the Fenrerix client calls through IJSRuntime (window.<name>), and Bootstrap tooltips.
(function () {
    'use strict';

    window.getOnlineStatus = function () {
        return navigator.onLine;
    };

    window.getCurrentURL = function () {
        return window.location.href;
    };

    window.getCurrentPageTitle = function () {
        return document.title;
    };

    window.OpenFileInNewTab = function (url) {
        window.open(url, '_blank');
    };

    window.BlazorScrollToId = function (id) {
        const element = document.getElementById(id);
        if (element) {
            element.scrollIntoView({ behavior: 'smooth', block: 'start' });
        }
    };

    // Keys that never change the value and must always pass.
    function isControlKey(e) {
        return e.ctrlKey || e.metaKey || e.altKey || e.key.length !== 1;
    }

    // The text the input would hold if `inserted` replaced the current selection.
    function proposedValue(input, inserted) {
        const value = input.value || '';
        const start = input.selectionStart ?? value.length;
        const end = input.selectionEnd ?? value.length;
        return value.slice(0, start) + inserted + value.slice(end);
    }

    // Attaches a filter once per element (the callers call it on every render): typing or pasting is refused
    // when `accepts(inserted, resultingValue)` says no. What the input already holds is never judged.
    function attachFilter(input, flag, accepts) {
        if (!input || input[flag]) {
            return;
        }
        input[flag] = true;
        input.addEventListener('keydown', function (e) {
            if (!isControlKey(e) && !accepts(e.key, proposedValue(input, e.key))) {
                e.preventDefault();
            }
        });
        input.addEventListener('paste', function (e) {
            const text = (e.clipboardData || window.clipboardData).getData('text');
            if (!accepts(text, proposedValue(input, text))) {
                e.preventDefault();
            }
        });
    }

    // Digits and a single decimal comma (da-DK).
    window.setDecimalInputFilter = function (input) {
        attachFilter(input, '__fenrerixDecimalFilter', function (inserted, result) {
            return /^[\d,]*$/.test(inserted) && (result.match(/,/g) || []).length <= 1;
        });
    };

    // Digits only (a year).
    window.setYearInputFilter = function (input) {
        attachFilter(input, '__fenrerixYearFilter', function (inserted) {
            return /^\d*$/.test(inserted);
        });
    };

    // Bootstrap tooltips for [data-bs-toggle="tooltip"], created on first hover or focus.
    function initTooltip(e) {
        const target = e.target instanceof Element ? e.target.closest('[data-bs-toggle="tooltip"]') : null;
        if (target && window.bootstrap && !bootstrap.Tooltip.getInstance(target)) {
            bootstrap.Tooltip.getOrCreateInstance(target).show();
        }
    }
    document.addEventListener('mouseover', initTooltip);
    document.addEventListener('focusin', initTooltip);

    // Blazor removes elements without telling Bootstrap: drop tooltips whose element has left the page.
    new MutationObserver(function () {
        document.querySelectorAll('body > .tooltip').forEach(function (tip) {
            const owner = document.querySelector('[aria-describedby="' + tip.id + '"]');
            if (!owner) {
                tip.remove();
            }
        });
    }).observe(document.documentElement, { childList: true, subtree: true });
})();
