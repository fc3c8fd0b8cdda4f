// Global functions the shared UI calls through IJSRuntime by name. Loaded by the host page
// (App.razor on the web, index.html in the desktop window) before the Blazor script.
(function () {
    "use strict";

    function base64ToBlob(base64, contentType) {
        const bytes = atob(base64);
        const buffer = new Uint8Array(bytes.length);
        for (let i = 0; i < bytes.length; i++) buffer[i] = bytes.charCodeAt(i);
        return new Blob([buffer], { type: contentType || "application/octet-stream" });
    }

    // Saves a file the app produced (exports, PDFs, documents).
    window.downloadFile = function (fileName, contentType, base64) {
        const url = URL.createObjectURL(base64ToBlob(base64, contentType));
        const link = document.createElement("a");
        link.href = url;
        link.download = fileName || "download";
        document.body.appendChild(link);
        link.click();
        link.remove();
        setTimeout(() => URL.revokeObjectURL(url), 60000);
    };

    // Prints a PDF through the browser: loads it into a hidden frame and opens the print dialog.
    window.printPdfContent = function (base64) {
        const url = URL.createObjectURL(base64ToBlob(base64, "application/pdf"));
        const frame = document.createElement("iframe");
        frame.style.position = "fixed";
        frame.style.width = "0";
        frame.style.height = "0";
        frame.style.border = "0";
        frame.src = url;
        frame.onload = function () {
            try {
                frame.contentWindow.focus();
                frame.contentWindow.print();
            } finally {
                setTimeout(() => { frame.remove(); URL.revokeObjectURL(url); }, 60000);
            }
        };
        document.body.appendChild(frame);
    };

    // Light/dark choice: stored in localStorage, applied as a class and data attribute on <html>.
    const darkModeKey = "BlazorDarkMode";
    window.BlazorDarkMode = {
        get: function () {
            try { return localStorage.getItem(darkModeKey); } catch { return null; }
        },
        set: function (value) {
            try { localStorage.setItem(darkModeKey, value); } catch { /* storage unavailable */ }
        },
        apply: function (mode) {
            const root = document.documentElement;
            root.classList.toggle("theme-dark", mode === "dark");
            root.classList.toggle("theme-light", mode !== "dark");
            root.setAttribute("data-theme", mode === "dark" ? "dark" : "light");
        }
    };

    // <html lang> and <html dir> follow the UI culture.
    window.valmeRexDocument = {
        setLanguage: function (language, direction) {
            document.documentElement.lang = language;
            document.documentElement.dir = direction;
        }
    };

    // Reports the page zoom (as a percentage of the zoom at start or at the last reset) to the
    // zoom indicator. Browser zoom changes devicePixelRatio and fires resize.
    let zoomRef = null;
    let zoomBaseline = window.devicePixelRatio || 1;
    let lastPercent = null;
    function reportZoom() {
        if (!zoomRef) return;
        const percent = Math.round((window.devicePixelRatio || 1) / zoomBaseline * 100);
        if (percent === lastPercent) return;
        lastPercent = percent;
        zoomRef.invokeMethodAsync("OnZoomChanged", percent).catch(() => { });
    }
    window.zoomWatcher = {
        start: function (dotnetRef) {
            zoomRef = dotnetRef;
            lastPercent = null;
            window.addEventListener("resize", reportZoom);
            reportZoom();
        },
        stop: function () {
            window.removeEventListener("resize", reportZoom);
            zoomRef = null;
        },
        resetBaseline: function () {
            zoomBaseline = window.devicePixelRatio || 1;
            lastPercent = null;
            reportZoom();
        }
    };
})();
