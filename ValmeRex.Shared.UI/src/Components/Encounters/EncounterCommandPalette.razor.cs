/*
 * Shows a list of encounter commands in a MudBlazor dialog. Picking one closes the dialog with an
 * Ok result that carries that command's Href, and Cancel closes it as cancelled.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Microsoft.Extensions.Localization;

namespace ValmeRex.Shared.UI.Components.Encounters;

public partial class EncounterCommandPalette : ComponentBase
{
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    /// <summary>
    /// Cascaded by the hosting MudBlazor dialog, so Select and Cancel work only when the component
    /// is rendered inside one.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

    public sealed class EncounterCommand
    {
        public string Label { get; init; } = string.Empty;
        public string Href { get; init; } = string.Empty;
    }

    [Parameter] public List<EncounterCommand> Commands { get; set; } = new();

    private void Select(string href) =>
        MudDialog.Close(DialogResult.Ok(href));

    private void Cancel() => MudDialog.Cancel();
}
