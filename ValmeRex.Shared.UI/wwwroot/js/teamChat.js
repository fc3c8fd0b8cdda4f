// Team chat composer: Enter sends (Shift+Enter starts a new line) and the box grows with its text.
function grow(textarea) {
    textarea.style.height = "auto";
    textarea.style.height = Math.min(textarea.scrollHeight, 200) + "px";
}

export function attachComposer(textarea, dotnetRef) {
    // Once per element: a render may call this again before the first call has returned.
    if (!textarea || textarea.composerAttached) return;
    textarea.composerAttached = true;
    textarea.addEventListener("input", () => grow(textarea));
    textarea.addEventListener("keydown", e => {
        if (e.key !== "Enter" || e.shiftKey || e.isComposing) return;
        e.preventDefault();
        const value = textarea.value;
        if (!value.trim()) return;
        dotnetRef.invokeMethodAsync("SendFromComposer", value).then(() => grow(textarea)).catch(() => { });
    });
    grow(textarea);
}

export function focusComposer(textarea) {
    if (textarea) textarea.focus();
}
