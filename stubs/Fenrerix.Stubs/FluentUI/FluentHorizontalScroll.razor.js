// Stand-in for the Microsoft.Fast.Components.FluentUI package, which NuGet does not serve here: only what Fenrerix.Client uses.
// Marks the root when the content is scrolled to an end (the CSS hides that button) and scrolls it, animated.
const easings = {
    'linear': t => t,
    'ease-in-out': t => t < 0.5 ? 2 * t * t : 1 - Math.pow(-2 * t + 2, 2) / 2,
};

export function init(root, content) {
    const update = () => {
        root.toggleAttribute('data-at-start', content.scrollLeft <= 1);
        root.toggleAttribute('data-at-end', content.scrollLeft + content.clientWidth >= content.scrollWidth - 1);
    };
    const resized = new ResizeObserver(update);
    const changed = new MutationObserver(update);
    resized.observe(content);
    changed.observe(content, { childList: true, subtree: true });
    content.addEventListener('scroll', update);
    update();
    let frame = 0;
    return {
        scroll(direction, speed, easing) {
            cancelAnimationFrame(frame);
            const from = content.scrollLeft;
            const to = Math.max(0, Math.min(content.scrollWidth - content.clientWidth, from + direction * content.clientWidth));
            const duration = Math.abs(to - from) / Math.max(1, speed) * 1000;
            const ease = easings[easing] ?? easings.linear;
            const start = performance.now();
            const step = now => {
                const t = duration > 0 ? Math.min(1, (now - start) / duration) : 1;
                content.scrollLeft = from + (to - from) * ease(t);
                if (t < 1) frame = requestAnimationFrame(step);
            };
            frame = requestAnimationFrame(step);
        },
        dispose() {
            cancelAnimationFrame(frame);
            resized.disconnect();
            changed.disconnect();
            content.removeEventListener('scroll', update);
        }
    };
}
