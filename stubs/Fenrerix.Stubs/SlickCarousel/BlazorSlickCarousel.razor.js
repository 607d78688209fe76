// Stand-in for the WMBlazorSlickCarousel package, which NuGet does not serve here: only what Fenrerix.Client uses.
// Measures the track (a horizontal scroller whose children are the slides) and scrolls it to a slide.
export function init(track, dotnet) {
    let timer;
    const measure = () => {
        clearTimeout(timer);
        timer = setTimeout(() => {
            const first = track.firstElementChild;
            const slide = first ? first.getBoundingClientRect().width || 1 : 1;
            const perView = Math.max(1, Math.round(track.clientWidth / slide));
            const atEnd = track.scrollLeft + track.clientWidth >= track.scrollWidth - 2;
            dotnet.invokeMethodAsync('Measured', track.childElementCount, perView, window.innerWidth,
                Math.round(track.scrollLeft / slide), atEnd);
        }, 60);
    };
    const observer = new MutationObserver(measure);
    observer.observe(track, { childList: true });
    track.addEventListener('scroll', measure);
    window.addEventListener('resize', measure);
    measure();
    return {
        go(index) {
            const slide = track.children[index];
            if (slide) track.scrollTo({ left: slide.offsetLeft - track.firstElementChild.offsetLeft, behavior: 'smooth' });
        },
        dispose() {
            clearTimeout(timer);
            observer.disconnect();
            track.removeEventListener('scroll', measure);
            window.removeEventListener('resize', measure);
        }
    };
}
