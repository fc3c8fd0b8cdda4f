// A signature pad on a <canvas>: pointer strokes, undo, clear and PNG export.
export function create(canvas) {
    const context = canvas.getContext("2d");
    const strokes = [];
    let current = null;

    function fit() {
        const ratio = window.devicePixelRatio || 1;
        const rect = canvas.getBoundingClientRect();
        canvas.width = Math.max(1, Math.round(rect.width * ratio));
        canvas.height = Math.max(1, Math.round(rect.height * ratio));
        context.setTransform(ratio, 0, 0, ratio, 0, 0);
        redraw();
    }

    function redraw() {
        context.clearRect(0, 0, canvas.width, canvas.height);
        context.lineWidth = 2;
        context.lineCap = "round";
        context.lineJoin = "round";
        context.strokeStyle = "#111";
        for (const stroke of strokes) {
            context.beginPath();
            stroke.forEach((p, i) => i === 0 ? context.moveTo(p.x, p.y) : context.lineTo(p.x, p.y));
            if (stroke.length === 1) context.lineTo(stroke[0].x + 0.1, stroke[0].y + 0.1);
            context.stroke();
        }
    }

    function point(e) {
        const rect = canvas.getBoundingClientRect();
        return { x: e.clientX - rect.left, y: e.clientY - rect.top };
    }

    function down(e) {
        canvas.setPointerCapture(e.pointerId);
        current = [point(e)];
        strokes.push(current);
        redraw();
        e.preventDefault();
    }

    function move(e) {
        if (!current) return;
        current.push(point(e));
        redraw();
        e.preventDefault();
    }

    function up() { current = null; }

    canvas.style.touchAction = "none";
    canvas.addEventListener("pointerdown", down);
    canvas.addEventListener("pointermove", move);
    canvas.addEventListener("pointerup", up);
    canvas.addEventListener("pointercancel", up);
    window.addEventListener("resize", fit);
    fit();

    return {
        // Empty pad gives an empty string, so the caller can tell "not signed".
        toPng: () => strokes.length === 0 ? "" : canvas.toDataURL("image/png"),
        clear: () => { strokes.length = 0; redraw(); },
        undo: () => { strokes.pop(); redraw(); },
        dispose: () => {
            canvas.removeEventListener("pointerdown", down);
            canvas.removeEventListener("pointermove", move);
            canvas.removeEventListener("pointerup", up);
            canvas.removeEventListener("pointercancel", up);
            window.removeEventListener("resize", fit);
        }
    };
}
