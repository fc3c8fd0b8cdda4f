/*
 * Code-behind for a dialog that shows a drug and allergen conflict and either confirms the
 * override with a free-text reason or cancels it. Severity picks a highlight color, and the
 * optional pre-translated strings replace the localized defaults.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Components.Encounters;

public partial class AllergyOverrideDialog
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;

    [Parameter] public string DrugName { get; set; } = string.Empty;
    [Parameter] public string AllergenName { get; set; } = string.Empty;
    [Parameter] public string Reaction { get; set; } = string.Empty;
    [Parameter] public string Severity { get; set; } = string.Empty;
    /// <summary>Optional pre-translated dialog title; falls back to the L key.</summary>
    [Parameter] public string? Title { get; set; }
    /// <summary>Optional pre-translated body copy.</summary>
    [Parameter] public string? Body { get; set; }
    /// <summary>Optional pre-translated severity label.</summary>
    [Parameter] public string? SeverityText { get; set; }

    /// <summary>
    /// Matched after lower-casing, so "Severe" or "MAJOR" give Error and "Moderate" gives Warning;
    /// anything else, including an empty string, gives Default.
    /// </summary>
    private Color SeverityColor =>
        Severity.ToLowerInvariant() switch
        {
            "severe" or "major" or "contraindicated" => Color.Error,
            "moderate" => Color.Warning,
            _ => Color.Default,
        };

    private string _reason = string.Empty;

    /// <summary>
    /// The reason is trimmed and returned as the Ok data, so a reason of only spaces comes back as
    /// an empty string.
    /// </summary>
    private void Confirm() => MudDialog.Close(DialogResult.Ok(_reason.Trim()));
    /// <summary>
    /// Cancelling returns no reason at all.
    /// </summary>
    private void Cancel() => MudDialog.Cancel();
}
