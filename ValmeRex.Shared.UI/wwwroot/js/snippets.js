// Text snippets: typing a snippet's trigger (e.g. ".comp") followed by a space in any text field
// replaces the trigger with the snippet's text.
let snippets = [];
let listening = false;

function expand(e) {
    const field = e.target;
    if (!(field instanceof HTMLTextAreaElement || field instanceof HTMLInputElement && field.type === "text")) return;
    if (e.inputType !== "insertText" || e.data !== " ") return;
    const caret = field.selectionStart;
    const before = field.value.slice(0, caret - 1);
    for (const snippet of snippets) {
        if (!snippet.trigger || !before.endsWith(snippet.trigger)) continue;
        const start = before.length - snippet.trigger.length;
        if (start > 0 && !/\s/.test(before[start - 1])) continue;
        field.value = field.value.slice(0, start) + snippet.body + field.value.slice(caret);
        const position = start + snippet.body.length;
        field.setSelectionRange(position, position);
        // Lets Blazor's binding see the new text.
        field.dispatchEvent(new Event("input", { bubbles: true }));
        field.dispatchEvent(new Event("change", { bubbles: true }));
        return;
    }
}

export function register(list) {
    // Longer triggers first, so ".comp2" wins over ".comp".
    snippets = (list || []).slice().sort((a, b) => (b.trigger || "").length - (a.trigger || "").length);
    if (!listening) {
        document.addEventListener("input", expand, true);
        listening = true;
    }
}
