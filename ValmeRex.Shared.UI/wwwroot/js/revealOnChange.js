// Brings a newly shown section (an edit form opened above a list) into view.
export function reveal(anchor) {
    if (!anchor) return;
    anchor.scrollIntoView({ behavior: "smooth", block: "start" });
    const field = anchor.parentElement && anchor.parentElement.querySelector("input:not([type=hidden]):not([disabled]), textarea:not([disabled])");
    if (field) field.focus({ preventScroll: true });
}
