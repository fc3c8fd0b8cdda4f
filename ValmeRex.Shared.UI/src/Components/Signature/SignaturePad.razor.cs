/*
 * Renders a labelled canvas with Undo and Clear buttons and does the drawing through a JavaScript
 * module loaded from the library's static content. After the first render, the component imports
 * the module and asks it to create a pad object bound to the canvas. Export, undo, clear and
 * dispose are all forwarded to that pad object. Until creation succeeds, _pad stays null, so those
 * calls do nothing or return null.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;

namespace ValmeRex.Shared.UI.Components.Signature;

/// <summary>JS-interop signature pad that exports the drawing as PNG.</summary>
public class SignaturePad : ComponentBase, IAsyncDisposable
{
    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Parameter] public string? Label { get; set; }
    /// <summary>
    /// Filled by the element reference capture during rendering and usable only after the first
    /// render, which is why pad creation waits for OnAfterRenderAsync.
    /// </summary>
    private ElementReference _canvas;
    private IJSObjectReference? _module;
    private IJSObjectReference? _pad;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "signature-pad");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "signature-pad__label");
        // Without a Label the localized "SignHere" text is shown, and the same value is reused
        // below as the canvas aria-label.
        builder.AddContent(4, Label ?? L["SignHere"].Value);
        builder.CloseElement();

        builder.OpenElement(6, "canvas");
        builder.AddAttribute(7, "class", "signature-pad__canvas");
        builder.AddAttribute(8, "aria-label", Label ?? L["SignHere"].Value);
        builder.AddElementReferenceCapture(9, value => _canvas = value);
        builder.CloseElement();

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "signature-pad__actions");

        builder.OpenComponent<MudButton>(13);
        builder.AddComponentParameter(14, "Size", Size.Small);
        builder.AddComponentParameter(15, "Variant", Variant.Text);
        builder.AddComponentParameter(16, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12.5 8c-2.65 0-5.05.99-6.9 2.6L2 7v9h9l-3.62-3.62c1.39-1.16 3.16-1.88 5.12-1.88 3.54 0 6.55 2.31 7.6 5.5l2.37-.78C21.08 11.03 17.15 8 12.5 8z\"/>");
        // Undo is private and reachable only through this button, while Clear is also public so
        // parent components can call it.
        builder.AddComponentParameter(17, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Undo));
        builder.AddComponentParameter(18, "ChildContent", (RenderFragment)(content => content.AddContent(19, L["Undo"].Value)));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(21);
        builder.AddComponentParameter(22, "Size", Size.Small);
        builder.AddComponentParameter(23, "Variant", Variant.Text);
        builder.AddComponentParameter(24, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 6.41L17.59 5 12 10.59 6.41 5 5 6.41 10.59 12 5 17.59 6.41 19 12 13.41 17.59 19 19 17.59 13.41 12z\"/>");
        builder.AddComponentParameter(25, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Clear));
        builder.AddComponentParameter(26, "ChildContent", (RenderFragment)(content => content.AddContent(27, L["Clear"].Value)));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Later renders are skipped so the module is imported and the pad created only once per
        // component.
        if (!firstRender) return;

        try
        {
            _module = await JS.InvokeAsync<IJSObjectReference>(
                "import", "./_content/ValmeRex.Shared.UI/js/signaturePad.js");
            _pad = await _module.InvokeAsync<IJSObjectReference>("create", _canvas);
        }
        catch (JSDisconnectedException)
        {
            // Circuit disconnected before the pad was created.
        }
    }

    /// <summary>
    /// Returns null if the pad was never created, such as before the first render completes or
    /// after the circuit dropped during creation; otherwise returns the string from the module's
    /// toPng.
    /// </summary>
    public async Task<string?> GetPngAsync() =>
        _pad is null ? null : await _pad.InvokeAsync<string>("toPng");

    public async Task Clear()
    {
        if (_pad is not null) await _pad.InvokeVoidAsync("clear");
    }

    private async Task Undo()
    {
        if (_pad is not null) await _pad.InvokeVoidAsync("undo");
    }

    public async ValueTask DisposeAsync()
    {
        try
        {
            // The pad's own dispose runs before its reference is released, and the module is
            // released last because the pad was created from it; a disconnect anywhere skips the
            // remaining steps.
            if (_pad is not null)
            {
                await _pad.InvokeVoidAsync("dispose");
                await _pad.DisposeAsync();
            }
            if (_module is not null) await _module.DisposeAsync();
        }
        catch (JSDisconnectedException)
        {
            // Circuit gone; skip dispose calls.
        }
    }
}
