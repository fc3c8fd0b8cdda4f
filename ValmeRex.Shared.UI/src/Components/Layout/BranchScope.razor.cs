using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace ValmeRex.Shared.UI.Components.Layout;

/// <summary>
/// Invisible glue: invokes <see cref="OnChanged"/> whenever the selected branch
/// changes, so a page can re-run its branch-scoped queries. Renders no markup
/// of its own.
/// </summary>
public class BranchScope : ComponentBase, IDisposable
{
    [Parameter]
    public EventCallback OnChanged { get; set; }

    [Inject]
    private IServiceProvider Services { get; set; } = null!;

    private BranchSelection? _branches;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
    }

    protected override async Task OnInitializedAsync()
    {
        // Without a registered BranchSelection, OnChanged is simply never raised.
        _branches = Services.GetService<BranchSelection>();
        if (_branches == null)
        {
            return;
        }
        // Subscribed before loading, so a change raised during the load still reaches the page.
        _branches.Changed += HandleChanged;
        await _branches.EnsureLoadedAsync();
    }

    /// <summary>
    /// Runs the page's handler on the renderer's context; the returned task is discarded.
    /// </summary>
    private void HandleChanged() => _ = InvokeAsync(() => OnChanged.InvokeAsync());

    public void Dispose()
    {
        if (_branches != null)
        {
            _branches.Changed -= HandleChanged;
        }
    }
}
