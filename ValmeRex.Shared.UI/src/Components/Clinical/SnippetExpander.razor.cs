/*
 * On the first render only, fetches clinical snippets for the current user through the circuit
 * gate and passes each trigger/body pair to the register function of a JavaScript module.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

namespace ValmeRex.Shared.UI.Components.Clinical;

public partial class SnippetExpander : ComponentBase
{
    [Inject] private ValmeRex.Shared.UI.Services.AppSessionState Session { get; set; } = null!;
    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private IServiceProvider Services { get; set; } = null!;
    [Inject] private ValmeRex.Shared.UI.Services.CircuitDataGate Gate { get; set; } = null!;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Later renders return here, so the fetch and registration run once per component
        // instance.
        if (!firstRender) return;

        try
        {
            var svc = Services.GetService<ValmeRexalSnippetService>();
            // When no ValmeRexalSnippetService is registered, nothing is fetched or registered.
            if (svc is null) return;

            var result = await Gate.RunAsync(() => svc.GetSnippetsAsync(Session.CurrentUser?.Id));
            // A null Response becomes an empty list, so register still receives a sequence.
            var snippets = result.Response ?? new List<ClinicalSnippetDto>();

            var module = await JS.InvokeAsync<IJSObjectReference>("import", "./_content/ValmeRex.Shared.UI/js/snippets.js");
            await module.InvokeVoidAsync("register",
                snippets.Select(s => new { trigger = s.Trigger, body = s.Body }));
        }
        catch (Exception)
        {
        }
    }
}
