/*
 * Shows the current page zoom percentage as a small pill with a reset button, and renders nothing
 * until a zoom value is known or while it is near 100%. After the first render it hands a .NET
 * object reference to the JS zoomWatcher, which then pushes each new percentage into
 * OnZoomChanged; that stores the value and queues a re-render. The reset button asks the host to
 * reset zoom when it can, otherwise shows a hint, and in both cases tells the watcher to reset its
 * baseline. Disposal stops the watcher and releases the reference.
 */
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;

namespace ValmeRex.Shared.UI.Components.Layout
{
    /// <summary>
    /// Always-in-title-bar pill showing the current zoom %.
    /// Hidden at 100% to avoid visual noise.
    /// JS reports the zoom percentage on every change.
    /// </summary>
    public class ZoomIndicator : ComponentBase, IAsyncDisposable
    {
        /// <summary>
        /// SVG markup handed to MudIconButton as the Icon of the reset button.
        /// </summary>
        private const string ResetIcon = "<g><path d=\"M0,0h24v24H0V0z\" fill=\"none\"/></g><g><g><path d=\"M12,5V2L8,6l4,4V7c3.31,0,6,2.69,6,6c0,2.97-2.17,5.43-5,5.91v2.02c3.95-0.49,7-3.85,7-7.93C20,8.58,16.42,5,12,5z\"/><path d=\"M6,13c0-1.65,0.67-3.15,1.76-4.24L6.34,7.34C4.9,8.79,4,10.79,4,13c0,4.08,3.05,7.44,7,7.93v-2.02 C8.17,18.43,6,15.97,6,13z\"/></g></g>";

        [Inject] private IZoomHostController ZoomHostController { get; set; } = default!;
        [Inject] private ISnackbar Snackbar { get; set; } = default!;
        [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
        [Inject] private IJSRuntime JS { get; set; } = default!;

        /// <summary>
        /// Null until JS first reports a value, so nothing renders before then.
        /// </summary>
        private int? _zoomPercent;
        /// <summary>
        /// Created once on the first render; DisposeAsync uses its presence to tell whether the
        /// watcher was started.
        /// </summary>
        private DotNetObjectReference<ZoomIndicator>? _selfRef;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Hidden when the percent is within 1 of 100: 99, 100 and 101 render nothing, while 98
            // or 102 show the pill.
            if (_zoomPercent is not int percent || Math.Abs(percent - 100) < 2)
                return;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "shell-zoom-indicator");

            builder.OpenElement(2, "span");
            builder.AddAttribute(3, "class", "shell-zoom-indicator__value");
            builder.AddContent(4, percent);
            builder.AddContent(5, "%");
            builder.CloseElement();

            builder.AddMarkupContent(6, " ");

            builder.OpenComponent<MudTooltip>(7);
            builder.AddComponentParameter(8, "Text", L["ResetZoom"].Value);
            builder.AddComponentParameter(9, "ChildContent", (RenderFragment)(tooltip =>
            {
                tooltip.OpenComponent<MudIconButton>(10);
                tooltip.AddComponentParameter(11, "Icon", ResetIcon);
                tooltip.AddComponentParameter(12, "Size", Size.Small);
                tooltip.AddComponentParameter(13, "Class", "shell-zoom-indicator__reset");
                tooltip.AddComponentParameter(14, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetZoomAsync));
                tooltip.AddComponentParameter(15, "aria-label", L["ResetZoom"]);
                tooltip.CloseComponent();
            }));
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// Runs only on the first render, where JS interop is available, so the watcher is
        /// registered exactly once.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                _selfRef = DotNetObjectReference.Create(this);
                await JS.InvokeVoidAsync("zoomWatcher.start", _selfRef);
            }
        }

        [JSInvokable]
        public void OnZoomChanged(int percent)
        {
            _zoomPercent = percent;
            // JS calls can arrive outside the renderer's synchronization context, so the re-render
            // is dispatched through InvokeAsync.
            InvokeAsync(StateHasChanged);
        }

        private async Task ResetZoomAsync()
        {
            if (ZoomHostController.SupportsNativeReset)
            {
                await ZoomHostController.ResetZoomAsync();
            }
            else
            {
                Snackbar.Add(L["ResetZoomHint"], Severity.Info);
            }

            // Runs after either branch, so the watcher's baseline is reset whether or not the host
            // could reset natively.
            await JS.InvokeVoidAsync("zoomWatcher.resetBaseline");
        }

        public async ValueTask DisposeAsync()
        {
            if (_selfRef != null)
            {
                try
                {
                    // A JSDisconnectedException means the JS side is already gone, so it is
                    // ignored and the reference is still disposed.
                    await JS.InvokeVoidAsync("zoomWatcher.stop");
                }
                catch (JSDisconnectedException)
                {
                }

                _selfRef.Dispose();
            }
        }
    }
}
