// Keyboard entry on the periodontal grid: Enter and the arrow keys move between the depth cells
// in reading order, and a cell's text is selected on focus so typing replaces it.
export function attach(container) {
    if (!container || container.dataset.perioAttached) return;
    container.dataset.perioAttached = "true";

    const cells = () => Array.from(container.querySelectorAll("input:not([disabled])"));

    container.addEventListener("focusin", e => {
        if (e.target instanceof HTMLInputElement) e.target.select();
    });

    container.addEventListener("keydown", e => {
        if (!(e.target instanceof HTMLInputElement)) return;
        const rtl = getComputedStyle(container).direction === "rtl";
        let step = 0;
        if (e.key === "Enter" || e.key === "Tab" && !e.shiftKey) step = 1;
        else if (e.key === "Tab" && e.shiftKey) step = -1;
        else if (e.key === "ArrowRight") step = rtl ? -1 : 1;
        else if (e.key === "ArrowLeft") step = rtl ? 1 : -1;
        if (step === 0) return;
        const list = cells();
        const next = list[list.indexOf(e.target) + step];
        if (next) {
            e.preventDefault();
            next.focus();
        }
    });
}
