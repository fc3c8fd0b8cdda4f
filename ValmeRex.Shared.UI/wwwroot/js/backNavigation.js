// Records the locations visited in this tab so that "back" and "return to" follow real browser
// history when the previous screen is the one wanted, and a fresh navigation otherwise.
const storageKey = "valmerex.backNavigation";
let lastPopTarget = null;

window.addEventListener("popstate", () => { lastPopTarget = location.href; });

function load() {
    try { return JSON.parse(sessionStorage.getItem(storageKey)) || []; } catch { return []; }
}

function save(entries) {
    try { sessionStorage.setItem(storageKey, JSON.stringify(entries.slice(-50))); } catch { /* storage unavailable */ }
}

// Called after each location change: a move back to the previous entry pops, anything else pushes.
export function remember() {
    const entries = load();
    const here = location.href;
    if (entries.length > 0 && entries[entries.length - 1] === here) return;
    if (entries.length > 1 && entries[entries.length - 2] === here) {
        entries.pop();
    } else {
        entries.push(here);
    }
    save(entries);
}

// Goes back when this tab has an earlier screen of the app; false when there is none.
export function goBack() {
    if (load().length > 1) {
        history.back();
        return true;
    }
    return false;
}

// Goes back when the previous screen is the given (absolute) address; false otherwise.
export function returnTo(url) {
    const entries = load();
    if (entries.length > 1 && entries[entries.length - 2] === url) {
        history.back();
        return true;
    }
    return false;
}

// Tells whether the move to the target came from the browser's back/forward buttons.
export function takeHistoryMove(target) {
    const isHistoryMove = lastPopTarget !== null && lastPopTarget === target;
    lastPopTarget = null;
    return { isHistoryMove: isHistoryMove, viewportWidth: window.innerWidth };
}
