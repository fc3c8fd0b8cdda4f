/*
 * Shows a branch dropdown bound to a BranchSelection service resolved optionally from the service
 * provider. It renders nothing when that service is not registered or reports no branches. On
 * initialization it subscribes to the service's Changed event and asks it to load branches. Each
 * change triggers a re-render that reads the current selection and branch list. Choosing an entry
 * calls the service's SelectAsync, and the component keeps no copy of the selection.
 */
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;

namespace ValmeRex.Shared.UI.Components.Layout;

public class BranchPicker : ComponentBase, IDisposable
{
    [Inject]
    private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject]
    private IServiceProvider Services { get; set; } = null!;
    /// <summary>
    /// Null until OnInitializedAsync runs, and stays null when no BranchSelection is registered.
    /// </summary>
    private BranchSelection? _branches;
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // Reads the field into a local once, so the whole render works on the same instance.
        BranchSelection? branches = _branches;
        if (branches != null && branches.HasBranches)
        {
            __builder.OpenComponent<MudBlazor.MudSelect<System.Nullable<System.Guid>>>(0);
            __builder.AddComponentParameter(1, "Value", branches.SelectedBranchId);
            __builder.AddComponentParameter(2, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Nullable<System.Guid>>(this, branches.SelectAsync));
            __builder.AddComponentParameter(3, "Dense", true);
            __builder.AddComponentParameter(4, "Margin", MudBlazor.Margin.Dense);
            __builder.AddComponentParameter(5, "Variant", MudBlazor.Variant.Outlined);
            __builder.AddComponentParameter(6, "Class", "branch-picker");
            __builder.AddComponentParameter(7, "AdornmentIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 4H4v2h16V4zm1 10v-2l-1-5H4l-1 5v2h1v6h10v-6h4v6h2v-6h1zm-9 4H6v-4h6v4z\"/>");
            __builder.AddComponentParameter(8, "Adornment", MudBlazor.Adornment.Start);
            __builder.AddComponentParameter(9, "aria-label", (string)L["Branch"]);
            __builder.AddAttribute(10, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
            {
                __builder2.OpenComponent<MudBlazor.MudSelectItem<System.Nullable<System.Guid>>>(11);
                // A null Guid is the all-branches entry, so picking it passes null to SelectAsync.
                __builder2.AddComponentParameter(12, "Value", (System.Nullable<System.Guid>)null);
                __builder2.AddAttribute(13, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                {
                    __builder3.AddContent(14, (string)L["AllBranches"]);
                }));
                __builder2.CloseComponent();
                foreach (ValmeRex.Services.DTOs.ClinicBranchDto branch in branches.Branches)
                {
                    __builder2.OpenComponent<MudBlazor.MudSelectItem<System.Nullable<System.Guid>>>(15);
                    __builder2.AddComponentParameter(16, "Value", (System.Nullable<System.Guid>)branch.Id);
                    __builder2.AddAttribute(17, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                    {
                        __builder3.AddContent(18, branch.Name);
                    }));
                    __builder2.CloseComponent();
                }
            }));
            __builder.CloseComponent();
        }
    }
    protected override async Task OnInitializedAsync()
    {
        // GetService returns null instead of throwing when the type is missing, so the component
        // simply renders nothing in that case.
        _branches = Services.GetService<BranchSelection>();
        if (_branches == null)
        {
            return;
        }
        // Subscribing before loading means any Changed raised by the load itself still reaches
        // OnChanged.
        _branches.Changed += OnChanged;
        await _branches.EnsureLoadedAsync();
    }
    private void OnChanged()
    {
        _ = InvokeAsync(StateHasChanged);
    }
    public void Dispose()
    {
        // Guards the case where no service was found, in which nothing was subscribed.
        if (_branches != null)
        {
            _branches.Changed -= OnChanged;
        }
    }
}
