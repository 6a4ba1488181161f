// Asks the user to confirm; true when confirmed.
export function confirmMessage(message) {
    return window.confirm(message);
}
