using System.Text.Json;
using System.Text.Json.Serialization;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Components.Primitives;

/// <summary>
/// Asks for confirmation before leaving a page whose model has changed since
/// it was loaded or last marked clean.
/// </summary>
public partial class UnsavedChangesGuard
{
    /// <summary>
    /// Cycles are written as null instead of throwing, so models with back-references still produce
    /// a snapshot.
    /// </summary>
    private static readonly JsonSerializerOptions SnapshotOptions = new()
    {
        ReferenceHandler = ReferenceHandler.IgnoreCycles,
    };

    private object? _model;
    private bool _wasEnabled;
    private string? _snapshot;

    [Inject]
    private BackNavigation Back { get; set; } = default!;

    [Inject]
    private IStringLocalizer<AppStrings> L { get; set; } = default!;

    [Inject]
    private IDialogService DialogService { get; set; } = default!;

    /// <summary>The edited model whose state is watched.</summary>
    [Parameter, EditorRequired]
    public object? Model { get; set; }

    /// <summary>Optional extra state included in the comparison.</summary>
    [Parameter]
    public Func<object?>? Watch { get; set; }

    /// <summary>Whether the guard is active.</summary>
    [Parameter]
    public bool Enabled { get; set; } = true;

    /// <summary>True when the watched state differs from the last snapshot.</summary>
    public bool IsDirty => Enabled && _model is not null && Snapshot() != _snapshot;

    protected override void OnParametersSet()
    {
        // Take a new baseline on a new model instance or when re-enabled, so edits made while
        // disabled never count as dirty.
        if (!ReferenceEquals(Model, _model) || (Enabled && !_wasEnabled))
        {
            _model = Model;
            _snapshot = Snapshot();
        }

        _wasEnabled = Enabled;
    }

    /// <summary>Takes the current state as the clean baseline.</summary>
    public void MarkClean() => _snapshot = Snapshot();

    private async Task ConfirmLeaveAsync(LocationChangingContext context)
    {
        if (!IsDirty || await Back.ClosesOverlayAsync(context))
        {
            return;
        }

        bool? discard = await DialogService.ShowMessageBoxAsync(
            L["UnsavedChangesTitle"],
            L["UnsavedChangesMessage"],
            yesText: L["DiscardChanges"],
            noText: null,
            cancelText: L["KeepEditing"],
            options: null);

        // Null means the box was dismissed, so only an explicit discard lets navigation proceed.
        if (discard == true)
        {
            MarkClean();
        }
        else
        {
            context.PreventNavigation();
        }
    }

    private string? Snapshot()
    {
        try
        {
            // Model and Watch value share one array, so a change in either changes the snapshot.
            return _model is null
                ? null
                : JsonSerializer.Serialize(new object?[] { _model, Watch?.Invoke() }, SnapshotOptions);
        }
        catch (Exception ex) when (ex is NotSupportedException or InvalidOperationException or JsonException)
        {
            // Unserializable state yields null, which matches a null baseline and so reads as
            // clean.
            return null;
        }
    }
}
