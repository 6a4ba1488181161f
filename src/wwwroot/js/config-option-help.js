// Positions the option help and read-only popovers under their anchor, and closes them when a
// scroll moves the anchor (the page or a box that holds it; the logs panels scrolling to their end
// do not). Both popovers share this module, so the scroll listeners are kept in a list.
const listeners = [];

export function getAnchorRect(anchorId) {
    const element = document.getElementById(anchorId);
    if (!element) {
        return null;
    }
    const r = element.getBoundingClientRect();
    return { top: r.top, left: r.left, bottom: r.bottom, width: r.width, height: r.height };
}

export function addScrollCloseListener(dotNetRef, anchorId) {
    const handler = (e) => {
        const anchor = document.getElementById(anchorId);
        if (!anchor || e.target.contains(anchor)) {
            dotNetRef.invokeMethodAsync('OnScrollClose').catch(() => { });
        }
    };
    listeners.push(handler);
    window.addEventListener('scroll', handler, { capture: true, passive: true });
}

export function removeScrollCloseListener() {
    for (const handler of listeners.splice(0)) {
        window.removeEventListener('scroll', handler, { capture: true });
    }
}
