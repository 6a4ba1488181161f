// Fills a log block (LogsPreView) with text, keeping it scrolled to the end when asked.
export function setLogText(id, text, autoScroll) {
    const block = document.getElementById(id);
    if (!block) {
        return;
    }
    block.textContent = text;
    if (autoScroll) {
        block.scrollTop = block.scrollHeight;
    }
}
