using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Net.Codecrete.QrCodeGenerator;

namespace ValmeRex.Shared.UI.Components.Primitives;

/// <summary>
/// Renders a string as a QR code, drawn as inline SVG.
/// </summary>
/// <remarks>
/// The code is a single SVG path on a white background, scaled to <see cref="Size"/>. No
/// JavaScript is involved: a QR code is deterministic from its input.
/// </remarks>
public class QrCodeImage : ComponentBase
{
    /// <summary>
    /// The quiet zone around the code, in modules.
    /// </summary>
    private const int QuietZone = 4;

    /// <summary>
    /// Encoding runs only when Value changes. _encodedValue remembers the last input handled,
    /// whether or not it encoded.
    /// </summary>
    private string? _encodedValue;
    private string? _path;
    private int _extent;

    /// <summary>
    /// The text to encode. An empty value renders nothing at all rather than a QR of a blank
    /// string.
    /// </summary>
    [Parameter, EditorRequired]
    public string Value { get; set; } = string.Empty;

    /// <summary>Rendered width and height, in pixels.</summary>
    [Parameter]
    public int Size { get; set; } = 220;

    /// <summary>Accessible label for the code.</summary>
    [Parameter]
    public string? AriaLabel { get; set; }

    /// <summary>Additional CSS class on the root element.</summary>
    [Parameter]
    public string? CssClass { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // _path stays null for empty input and for input too long to encode.
        if (_path is null)
        {
            // Empty or too long to encode: show nothing.
            return;
        }

        builder.OpenElement(0, "svg");
        builder.AddAttribute(1, "class", $"qr-code-image {CssClass}");
        // The viewBox is in modules and width/height scale it to Size. A 21-module code gets 21 +
        // 2 × 4 = 29 units, drawn at 220 px by default.
        builder.AddAttribute(2, "viewBox", $"0 0 {_extent} {_extent}");
        builder.AddAttribute(3, "width", Size);
        builder.AddAttribute(4, "height", Size);
        builder.AddAttribute(5, "role", "img");
        builder.AddAttribute(6, "aria-label", AriaLabel);
        // Keeps module edges unblended, so neighbouring squares show no faint seams after scaling.
        builder.AddAttribute(7, "shape-rendering", "crispEdges");
        builder.AddAttribute(8, "xmlns", "http://www.w3.org/2000/svg");

        builder.OpenElement(9, "rect");
        builder.AddAttribute(10, "width", _extent);
        builder.AddAttribute(11, "height", _extent);
        builder.AddAttribute(12, "fill", "#ffffff");
        builder.CloseElement();

        builder.OpenElement(14, "path");
        builder.AddAttribute(15, "d", _path);
        builder.AddAttribute(16, "fill", "#000000");
        builder.CloseElement();

        builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        // Changes to Size, AriaLabel or CssClass alone reuse the cached path.
        if (Value == _encodedValue)
        {
            return;
        }

        _encodedValue = Value;
        // Cleared before encoding, so an input that fails to encode shows nothing rather than the
        // previous code.
        _path = null;

        if (string.IsNullOrEmpty(Value))
        {
            return;
        }

        try
        {
            // Low error correction leaves the most room for data in each symbol size.
            var qr = QrCode.EncodeText(Value, QrCode.Ecc.Low);
            _path = qr.ToGraphicsPath(QuietZone);

            // The quiet zone added to both sides.
            _extent = qr.Size + 2 * QuietZone;
        }
        catch (DataTooLongException)
        {
            // Too long to encode: render nothing.
        }
    }
}
