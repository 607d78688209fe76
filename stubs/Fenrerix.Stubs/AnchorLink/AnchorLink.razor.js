// Stand-in for the Blazor.AnchorLink package, which NuGet does not serve here: only what Fenrerix.Client uses.
export function scrollToId(id) {
    document.getElementById(id)?.scrollIntoView({ behavior: 'smooth', block: 'start' });
}
