/*
 * Page component that lists offline sync conflicts and lets the user settle each one by keeping
 * the server's value or queueing their own. The sync coordinator is resolved optionally at
 * initialization, and its absence alone selects the clients-only notice. LoadAsync fills the
 * conflict list, and ResolveAsync wraps each button action, reloads the list after success and
 * reports the outcome through the snackbar. The render tree is built by hand, and RenderBody picks
 * exactly one view from the loading, error, coordinator and count state.
 */
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Sync.Client.Abstractions;
using ValmeRex.Sync.Client.Persistence;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System.Text.Json;

namespace ValmeRex.Shared.UI.Pages.Sync;

/// <summary>
/// Reviews divergent offline edits: keep the server's value, or queue mine.
/// Server-only deployments see an empty-state notice and no actions.
/// </summary>
[Authorize]
[Route("/sync/conflicts")]
public class Conflicts : ComponentBase
{
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    /// <summary>
    /// The service provider is injected instead of the coordinator itself, so that a host without
    /// IClientSyncCoordinator can still build this page.
    /// </summary>
    [Inject] private IServiceProvider Services { get; set; } = null!;

    /// <summary>
    /// Null when the host registers no coordinator, and then no load or resolve action ever reaches
    /// it.
    /// </summary>
    private IClientSyncCoordinator? _coordinator;
    private IReadOnlyList<SyncConflictRecord> _conflicts = Array.Empty<SyncConflictRecord>();
    /// <summary>
    /// Id of the single conflict whose action is in flight, or null, and it drives which card's
    /// buttons are disabled.
    /// </summary>
    private Guid? _resolving;
    /// <summary>
    /// True only while GetConflictsAsync is awaited, and it both replaces the body with a progress
    /// bar and disables Refresh.
    /// </summary>
    private bool _loading;
    /// <summary>
    /// Holds the message of the last failed load or resolve, and it is cleared at the start of each
    /// new attempt.
    /// </summary>
    private string? _error;

    /// <summary>
    /// The integer arguments are source sequence numbers the renderer uses to diff frames between
    /// renders, so each call site keeps its own constant.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, L["SyncConflicts"].Value)));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");
        builder.OpenComponent<MudContainer>(4);
        builder.AddComponentParameter(5, "MaxWidth", MaxWidth.Large);
        builder.AddComponentParameter(6, "Class", "py-6");
        // The container's content is delegated to RenderBody, so the state checks run again on
        // every render.
        builder.AddAttribute(7, "ChildContent", (RenderFragment)RenderBody);
        builder.CloseComponent();
    }

    /// <summary>
    /// The checks are ordered so that loading beats error, error beats the missing-coordinator
    /// notice, and that beats the empty list; each early return renders only that one state.
    /// </summary>
    private void RenderBody(RenderTreeBuilder builder)
    {
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "mb-4");
        builder.OpenComponent<PageHeader>(10);
        builder.AddComponentParameter(11, "Title", L["SyncConflicts"].Value);
        builder.AddComponentParameter(12, "Subtitle", L["SyncConflictsHint"].Value);
        builder.AddAttribute(13, "Actions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(14);
            actions.AddComponentParameter(15, "Variant", Variant.Outlined);
            actions.AddComponentParameter(16, "StartIcon", Icons.Material.Filled.Refresh);
            actions.AddComponentParameter(17, "Disabled", _loading);
            // With the component as receiver, Blazor re-renders when the handler first yields and
            // again when it completes, so the progress bar appears during the reload.
            actions.AddComponentParameter(18, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
            actions.AddAttribute(19, "ChildContent", (RenderFragment)(label => label.AddContent(20, L["Refresh"].Value)));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        if (_loading)
        {
            builder.OpenComponent<MudProgressLinear>(21);
            builder.AddComponentParameter(22, "Indeterminate", true);
            builder.CloseComponent();
            return;
        }

        // An error hides any previously loaded conflicts, even though _conflicts still holds the
        // last successful result.
        if (!string.IsNullOrWhiteSpace(_error))
        {
            builder.OpenComponent<MudAlert>(23);
            builder.AddComponentParameter(24, "Severity", Severity.Error);
            builder.AddAttribute(25, "ChildContent", (RenderFragment)(alert => alert.AddContent(26, _error)));
            builder.CloseComponent();
            return;
        }

        // Reached only after loading and errors are ruled out; a missing coordinator means this
        // deployment has no client store to query.
        if (_coordinator is null)
        {
            builder.OpenComponent<MudAlert>(27);
            builder.AddComponentParameter(28, "Severity", Severity.Info);
            builder.AddAttribute(29, "ChildContent", (RenderFragment)(alert => alert.AddContent(30, L["SyncConflictsClientsOnly"].Value)));
            builder.CloseComponent();
            return;
        }

        if (_conflicts.Count == 0)
        {
            builder.OpenComponent<MudAlert>(31);
            builder.AddComponentParameter(32, "Severity", Severity.Success);
            builder.AddAttribute(33, "ChildContent", (RenderFragment)(alert => alert.AddContent(34, L["NoSyncConflicts"].Value)));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudStack>(35);
        builder.AddComponentParameter(36, "Spacing", 3);
        builder.AddAttribute(37, "ChildContent", (RenderFragment)(list =>
        {
            foreach (var conflict in _conflicts)
            {
                RenderConflict(list, conflict);
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders one card per conflict, with the entity and version metadata and two action buttons
    /// on the top row and the two payloads below. Every lambda captures this conflict, so each
    /// button acts on its own Id.
    /// </summary>
    private void RenderConflict(RenderTreeBuilder builder, SyncConflictRecord conflict)
    {
        builder.OpenComponent<MudPaper>(38);
        builder.AddComponentParameter(39, "Outlined", true);
        builder.AddComponentParameter(40, "Class", "pa-4");
        builder.AddAttribute(41, "ChildContent", (RenderFragment)(paper =>
        {
            paper.OpenComponent<MudStack>(42);
            paper.AddComponentParameter(43, "Row", true);
            paper.AddComponentParameter(44, "AlignItems", (AlignItems?)AlignItems.Start);
            paper.AddComponentParameter(45, "Justify", (Justify?)Justify.SpaceBetween);
            paper.AddAttribute(46, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenElement(47, "div");
                row.OpenComponent<MudText>(48);
                row.AddComponentParameter(49, "Typo", Typo.subtitle2);
                row.AddAttribute(50, "ChildContent", (RenderFragment)(text => text.AddContent(51, L.Lookup(conflict.EntityType))));
                row.CloseComponent();
                row.AddMarkupContent(52, "\n");
                row.OpenComponent<MudText>(53);
                row.AddComponentParameter(54, "Typo", Typo.caption);
                row.AddComponentParameter(55, "Color", Color.Secondary);
                row.AddAttribute(56, "ChildContent", (RenderFragment)(meta =>
                {
                    // The id is wrapped in a left-to-right isolate so it keeps its character order
                    // inside a right-to-left page.
                    meta.OpenElement(57, "bdi");
                    meta.AddAttribute(58, "dir", "ltr");
                    meta.AddContent(59, conflict.EntityId);
                    meta.CloseElement();
                    meta.AddMarkupContent(60, " · ");
                    // The localized format receives the client's base version and then the
                    // server's version as its two arguments.
                    meta.AddContent(61, L["SyncConflictVersions", conflict.ClientBaseVersion, conflict.ServerVersion].Value);
                    meta.AddMarkupContent(62, " · ");
                    // The creation time is shown in local time, using the current culture's short
                    // date and time pattern.
                    meta.AddContent(63, conflict.CreatedAt.ToLocalTime().ToString("g"));
                }));
                row.CloseComponent();
                row.CloseElement();
                row.AddMarkupContent(64, "\n");
                row.OpenComponent<MudStack>(65);
                row.AddComponentParameter(66, "Row", true);
                row.AddComponentParameter(67, "Spacing", 1);
                row.AddAttribute(68, "ChildContent", (RenderFragment)(buttons =>
                {
                    buttons.OpenComponent<MudButton>(69);
                    buttons.AddComponentParameter(70, "Variant", Variant.Text);
                    buttons.AddComponentParameter(71, "Size", Size.Small);
                    // Both buttons test the same id, so they disable together only on the card
                    // being resolved, while the other cards stay clickable.
                    buttons.AddComponentParameter(72, "Disabled", IsResolving(conflict.Id));
                    buttons.AddComponentParameter(73, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => KeepServerAsync(conflict.Id)));
                    buttons.AddAttribute(74, "ChildContent", (RenderFragment)(label => label.AddContent(75, L["KeepServer"].Value)));
                    buttons.CloseComponent();
                    buttons.AddMarkupContent(76, "\n");
                    buttons.OpenComponent<MudButton>(77);
                    buttons.AddComponentParameter(78, "Variant", Variant.Filled);
                    buttons.AddComponentParameter(79, "Color", Color.Primary);
                    buttons.AddComponentParameter(80, "Size", Size.Small);
                    buttons.AddComponentParameter(81, "Disabled", IsResolving(conflict.Id));
                    buttons.AddComponentParameter(82, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => KeepMineAsync(conflict.Id)));
                    buttons.AddAttribute(83, "ChildContent", (RenderFragment)(label => label.AddContent(84, L["KeepMine"].Value)));
                    buttons.CloseComponent();
                }));
                row.CloseComponent();
            }));
            paper.CloseComponent();
            paper.AddMarkupContent(85, "\n");
            paper.OpenComponent<MudGrid>(86);
            paper.AddComponentParameter(87, "Class", "mt-3");
            paper.AddAttribute(88, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(89);
                grid.AddComponentParameter(90, "xs", 12);
                grid.AddComponentParameter(91, "md", 6);
                grid.AddAttribute(92, "ChildContent", (RenderFragment)(item =>
                {
                    // Each payload sits in a collapsed details element so long JSON does not
                    // stretch the list until it is opened.
                    item.OpenElement(93, "details");
                    item.OpenElement(94, "summary");
                    item.AddContent(95, L["MyRejectedValues"].Value);
                    item.CloseElement();
                    item.AddMarkupContent(96, "\n");
                    item.OpenElement(97, "pre");
                    item.AddAttribute(98, "dir", "ltr");
                    item.AddAttribute(99, "class", "mt-2");
                    // The pre-wrap and anywhere styles let long unbroken JSON tokens wrap inside
                    // the half-width column instead of overflowing it.
                    item.AddAttribute(100, "style", "white-space:pre-wrap;overflow-wrap:anywhere");
                    item.AddContent(101, PrettyJson(conflict.LocalPayloadJson));
                    item.CloseElement();
                    item.CloseElement();
                }));
                grid.CloseComponent();
                grid.AddMarkupContent(102, "\n");
                grid.OpenComponent<MudItem>(103);
                grid.AddComponentParameter(104, "xs", 12);
                grid.AddComponentParameter(105, "md", 6);
                grid.AddAttribute(106, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenElement(107, "details");
                    item.OpenElement(108, "summary");
                    item.AddContent(109, L["ServerValuesInUse"].Value);
                    item.CloseElement();
                    item.AddMarkupContent(110, "\n");
                    item.OpenElement(111, "pre");
                    item.AddAttribute(112, "dir", "ltr");
                    item.AddAttribute(113, "class", "mt-2");
                    item.AddAttribute(114, "style", "white-space:pre-wrap;overflow-wrap:anywhere");
                    item.AddContent(115, PrettyJson(conflict.AuthoritativePayloadJson));
                    item.CloseElement();
                    item.CloseElement();
                }));
                grid.CloseComponent();
            }));
            paper.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The coordinator is looked up before the first load because LoadAsync returns at once when it
    /// is null.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _coordinator = Services.GetService<IClientSyncCoordinator>();
        await LoadAsync();
    }

    /// <summary>
    /// Without a coordinator nothing changes, so _conflicts stays empty and the clients-only notice
    /// renders.
    /// </summary>
    private async Task LoadAsync()
    {
        if (_coordinator is null)
        {
            return;
        }

        _loading = true;
        _error = null;
        try
        {
            _conflicts = await _coordinator.GetConflictsAsync();
        }
        catch (Exception ex)
        {
            // Load failures never throw to the caller; they become the error alert, and
            // ResolveAsync relies on this when it reloads.
            _error = ex.Message;
        }
        finally
        {
            _loading = false;
        }
    }

    /// <summary>
    /// The null-forgiving access holds because these buttons render only after RenderBody has
    /// confirmed the coordinator exists.
    /// </summary>
    private Task KeepServerAsync(Guid conflictId)
        => ResolveAsync(conflictId, id => _coordinator!.KeepServerAsync(id), L["ServerVersionKept"]);

    private Task KeepMineAsync(Guid conflictId)
        => ResolveAsync(conflictId, id => _coordinator!.KeepMineAsync(id), L["YourValuesQueued"]);

    /// <summary>
    /// Shared by both buttons, it marks the conflict as resolving, runs the given coordinator call,
    /// shows the confirmation, and reloads so the settled conflict leaves the list. If the action
    /// throws, the list is not reloaded and the message is shown in the error alert and an error
    /// snackbar.
    /// </summary>
    private async Task ResolveAsync(Guid conflictId, Func<Guid, Task> action, string confirmation)
    {
        _resolving = conflictId;
        _error = null;
        try
        {
            await action(conflictId);
            Snackbar.Add(confirmation, Severity.Success);
            // A reload failure here is caught inside LoadAsync, so the success snackbar has
            // already been shown while the page switches to the error alert.
            await LoadAsync();
        }
        catch (Exception ex)
        {
            _error = ex.Message;
            Snackbar.Add(L["ConflictCouldNotBeResolved"], Severity.Error);
        }
        finally
        {
            // Cleared in finally so the card's buttons are enabled again whether the action
            // succeeded or failed.
            _resolving = null;
        }
    }

    private bool IsResolving(Guid conflictId) => _resolving == conflictId;

    /// <summary>
    /// Re-indents the stored payload for side-by-side reading. Falls back to
    /// the raw text rather than failing on a value that is not valid JSON.
    /// </summary>
    private static string PrettyJson(string json)
    {
        // For example, {"a":1,"b":[2]} becomes a multi-line block with nested members indented,
        // while text such as abc fails to parse and is returned unchanged.
        try
        {
            // The document is disposed once serialization finishes, because its root element is
            // only valid while the document is alive.
            using var doc = JsonDocument.Parse(json);
            return JsonSerializer.Serialize(doc.RootElement, new JsonSerializerOptions { WriteIndented = true });
        }
        catch (JsonException)
        {
            return json;
        }
    }
}
