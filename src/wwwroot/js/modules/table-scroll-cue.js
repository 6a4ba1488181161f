// Edge cues on wide tables: a [data-table-scroll-cue] shell gets the classes "can-scroll-left"
// and "can-scroll-right" while its [data-table-scroll-region] can scroll that way.
const wired = new Map();
let lastInteraction = 0;

function update(shell) {
    const region = shell.querySelector('[data-table-scroll-region]');
    if (!region) {
        return;
    }
    shell.classList.toggle('can-scroll-left', region.scrollLeft > 0);
    shell.classList.toggle('can-scroll-right', region.scrollLeft + region.clientWidth < region.scrollWidth - 1);
}

export function initTableScrollCue() {
    window.addEventListener('resize', updateTableScrollCue, { passive: true });
    updateTableScrollCue();
}

export function updateTableScrollCue() {
    document.querySelectorAll('[data-table-scroll-cue]').forEach(shell => {
        if (!wired.has(shell)) {
            const region = shell.querySelector('[data-table-scroll-region]');
            const onScroll = () => { lastInteraction = Date.now(); update(shell); };
            region?.addEventListener('scroll', onScroll, { passive: true });
            wired.set(shell, { region, onScroll });
        }
        update(shell);
    });
}

export function disposeTableScrollCue() {
    window.removeEventListener('resize', updateTableScrollCue);
    for (const { region, onScroll } of wired.values()) {
        region?.removeEventListener('scroll', onScroll);
    }
    wired.clear();
}

// True right after the user scrolled a table, so a blur caused by scrolling can be told apart.
export function wasRecentCueInteraction() {
    return Date.now() - lastInteraction < 400;
}

// True when focus has left the given element (e.g. an edited table row).
export function isFocusOutsideElement(element) {
    return !element || !element.contains(document.activeElement);
}
