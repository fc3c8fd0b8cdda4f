/*
 * Shows a sync-status button in the layout that opens a popover with connection, phase, pending
 * changes, conflicts and last success time, plus actions to sync now, rebase or review conflicts.
 * Initialization looks up the sync coordinator and session manager from the service provider; if
 * either is missing, nothing is subscribed and nothing renders. Status arrives two ways:
 * RefreshStatusAsync fetches it at startup and after each session change, and the coordinator
 * pushes snapshots through StatusChanged. Both write _status, which every computed display
 * property reads, and both rerender through InvokeAsync. Dispose sets _disposed and unsubscribes,
 * and each handler checks that flag.
 */
using ValmeRex.Sync.Client.Abstractions;
using ValmeRex.Sync.Client.Session;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Components.Layout;

public class SyncStatusMenu : ComponentBase, IDisposable
{
    [Inject]
    private IStringLocalizer<AppStrings> L { get; set; } = default!;

    [Inject]
    private NavigationManager Navigation { get; set; } = default!;

    /// <summary>
    /// The provider is injected instead of the sync services themselves, so GetService can return
    /// null when sync is not registered rather than making injection fail.
    /// </summary>
    [Inject]
    private IServiceProvider Services { get; set; } = default!;

    /// <summary>
    /// Null when the service is not registered; render, actions and handlers all tolerate that.
    /// </summary>
    private IClientSyncCoordinator? _coordinator;
    private IClientSessionManager? _sessions;
    /// <summary>
    /// Null means no snapshot yet, a fetch in progress, or sync not allowed for the current
    /// session; each display property has a fallback for null.
    /// </summary>
    private ClientSyncStatus? _status;
    /// <summary>
    /// Set by Dispose and checked by every handler and after every await, so late events and
    /// finished fetches neither store status nor rerender.
    /// </summary>
    private bool _disposed;

    /// <summary>
    /// True only when a current session exists that needs no onboarding and whose tenant is active,
    /// needs no setup and is subscription-eligible; a null session or tenant gives false. Actions
    /// and handlers check it again because the session can change between render and click.
    /// </summary>
    private bool CanSync =>
        _sessions?.Current is { RequiresOnboarding: false, Tenant: { RequiresSetup: false, IsActive: true, IsSubscriptionEligible: var subscriptionEligible } }
        && subscriptionEligible;

    /// <summary>
    /// The first matching arm wins, so a running sync hides offline, error and pending states, and
    /// a null status falls to the last arm. The order differs from StatusColor, so an offline
    /// status with an error gets the offline icon but the error color.
    /// </summary>
    private string StatusIcon => _status switch
    {
        { IsRunning: true } => """<path d="M0 0h24v24H0z" fill="none"/><path d="M12 4V1L8 5l4 4V6c3.31 0 6 2.69 6 6 0 1.01-.25 1.97-.7 2.8l1.46 1.46C19.54 15.03 20 13.57 20 12c0-4.42-3.58-8-8-8zm0 14c-3.31 0-6-2.69-6-6 0-1.01.25-1.97.7-2.8L5.24 7.74C4.46 8.97 4 10.43 4 12c0 4.42 3.58 8 8 8v3l4-4-4-4v3z"/>""",
        { IsOnline: false } => """<path d="M0 0h24v24H0z" fill="none"/><path d="M19.35 10.04C18.67 6.59 15.64 4 12 4c-1.48 0-2.85.43-4.01 1.17l1.46 1.46C10.21 6.230 11.08 6 12 6c3.04 0 5.5 2.46 5.5 5.5v.5H19c1.66 0 3 1.34 3 3 0 1.13-.64 2.11-1.56 2.62l1.45 1.45C23.16 18.16 24 16.68 24 15c0-2.64-2.05-4.78-4.65-4.96zM3 5.27l2.75 2.74C2.56 8.15 0 10.77 0 14c0 3.31 2.69 6 6 6h11.73l2 2L21 20.73 4.27 4 3 5.27zM7.73 10l8 8H6c-2.21 0-4-1.79-4-4s1.79-4 4-4h1.73z"/>""".Replace("6.230", "6.23"),
        { LastError: not null } => """<path d="M0 0h24v24H0z" fill="none"/><path d="M19.35 10.04C18.67 6.59 15.64 4 12 4c-1.48 0-2.85.43-4.01 1.17l1.46 1.46C10.21 6.23 11.08 6 12 6c3.04 0 5.5 2.46 5.5 5.5v.5H19c1.66 0 3 1.34 3 3 0 1.13-.64 2.11-1.56 2.62l1.45 1.45C23.16 18.16 24 16.68 24 15c0-2.64-2.05-4.78-4.65-4.96zM3 5.27l2.75 2.74C2.56 8.15 0 10.77 0 14c0 3.31 2.69 6 6 6h11.73l2 2L21 20.73 4.27 4 3 5.27zM7.73 10l8 8H6c-2.21 0-4-1.79-4-4s1.79-4 4-4h1.73z"/>""",
        { PendingChanges: > 0 } => """<path d="M0 0h24v24H0z" fill="none"/><path d="M19.35 10.04C18.67 6.59 15.64 4 12 4 9.11 4 6.6 5.64 5.35 8.04 2.34 8.36 0 10.91 0 14c0 3.31 2.69 6 6 6h13c2.76 0 5-2.24 5-5 0-2.64-2.05-4.78-4.65-4.96zM14 13v4h-4v-4H7l5-5 5 5h-3z"/>""",
        _ => """<path d="M0 0h24v24H0z" fill="none"/><path d="M19.35 10.04C18.67 6.59 15.64 4 12 4 9.11 4 6.6 5.64 5.35 8.04 2.34 8.36 0 10.91 0 14c0 3.31 2.69 6 6 6h13c2.76 0 5-2.24 5-5 0-2.64-2.05-4.78-4.65-4.96zM10 17l-3.5-3.5 1.41-1.41L10 14.17 15.18 9l1.41 1.41L10 17z"/>"""
    };

    /// <summary>
    /// An error outranks offline here, and a null status falls to Inherit.
    /// </summary>
    private Color StatusColor => _status switch
    {
        { LastError: not null } => Color.Error,
        { IsOnline: false } => Color.Default,
        { PendingChanges: > 0 } => Color.Warning,
        _ => Color.Inherit
    };

    /// <summary>
    /// Property patterns never match null, so a null status passes them and reaches the null arm.
    /// Example: not running, LastError set and PendingChanges 3 gives the attention text, because
    /// the error arm comes before the queued arm.
    /// </summary>
    private string StatusSummary => _status switch
    {
        { IsRunning: true } status => status.Phase switch
        {
            ClientSyncPhase.Uploading => L["SyncStatusUploading"],
            ClientSyncPhase.Downloading => L["SyncStatusDownloading"],
            ClientSyncPhase.Rebasing => L["SyncStatusRebasing"],
            _ => L["SyncStatusRunning"]
        },
        { LastError: not null } => L["SyncStatusAttention"],
        { PendingChanges: > 0 } => L["SyncStatusQueued"],
        null => L["SyncStatusPreparing"],
        _ => L["SyncStatusUpToDate"]
    };

    /// <summary>
    /// The "g" format gives the short date and time of the current culture; a missing timestamp or
    /// status shows the Never text.
    /// </summary>
    private string LastSuccessText =>
        _status?.LastSuccessAt is { } value
            ? value.ToLocalTime().ToString("g")
            : L["Never"];

    /// <summary>
    /// Compares with true so that a null status reads as offline.
    /// </summary>
    private string ConnectionText => L[_status?.IsOnline == true ? "Online" : "Offline"];

    /// <summary>
    /// The key is built from the enum member name, so phase Uploading reads "SyncPhaseUploading";
    /// each phase value needs a matching resource entry.
    /// </summary>
    private string PhaseText => _status is null
        ? L["SyncPhaseStarting"]
        : L[$"SyncPhase{_status.Phase}"];

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Renders nothing until initialization has resolved the coordinator, or while the session
        // does not allow sync; a session change rerenders and can make the menu appear.
        if (_coordinator is null || !CanSync)
        {
            return;
        }

        // Sequence numbers are fixed literals that stay constant across renders so the diff can
        // match frames; nested fragments continue the count.
        builder.OpenComponent<MudMenu>(0);
        builder.AddComponentParameter(1, "AnchorOrigin", (Origin?)Origin.BottomCenter);
        builder.AddComponentParameter(2, "TransformOrigin", Origin.TopCenter);
        builder.AddComponentParameter(3, "Dense", true);
        builder.AddComponentParameter(4, "PopoverClass", "shell-sync-popover");
        // MudMenu passes its MenuContext to the activator, and the button toggles the popover
        // through it; icon and color are recomputed on every render.
        builder.AddAttribute(5, "ActivatorContent", (RenderFragment<MenuContext>)(context => activator =>
        {
            activator.OpenComponent<MudIconButton>(6);
            activator.AddComponentParameter(7, "Icon", StatusIcon);
            activator.AddComponentParameter(8, "Color", StatusColor);
            // The callback's receiver is this component, so the component rerenders after each
            // click is handled.
            activator.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<MouseEventArgs, Task>(context.ToggleAsync)));
            activator.AddComponentParameter(10, "title", L["Sync"]);
            activator.AddComponentParameter(11, "aria-label", L["Sync"]);
            activator.CloseComponent();
        }));
        builder.AddAttribute(12, "ChildContent", (RenderFragment)(body =>
        {
            body.OpenElement(13, "div");
            body.AddAttribute(14, "class", "pa-4 shell-sync-popover__body");

            body.OpenComponent<MudStack>(15);
            body.AddComponentParameter(16, "Row", true);
            body.AddComponentParameter(17, "AlignItems", (AlignItems?)AlignItems.Center);
            body.AddComponentParameter(18, "Justify", (Justify?)Justify.SpaceBetween);
            body.AddAttribute(19, "ChildContent", (RenderFragment)(header =>
            {
                header.OpenComponent<MudText>(20);
                header.AddComponentParameter(21, "Typo", Typo.subtitle2);
                header.AddAttribute(22, "ChildContent", (RenderFragment)(text => text.AddContent(23, L["OfflineSync"].Value)));
                header.CloseComponent();
                // A null status counts as not running, so no spinner shows before the first
                // snapshot.
                if (_status?.IsRunning ?? false)
                {
                    header.OpenComponent<MudProgressCircular>(24);
                    header.AddComponentParameter(25, "Indeterminate", true);
                    header.AddComponentParameter(26, "Size", Size.Small);
                    header.CloseComponent();
                }
            }));
            body.CloseComponent();

            body.OpenComponent<MudText>(28);
            body.AddComponentParameter(29, "Typo", Typo.caption);
            body.AddComponentParameter(30, "Color", Color.Secondary);
            body.AddComponentParameter(31, "Class", "mt-1");
            body.AddAttribute(32, "ChildContent", (RenderFragment)(text => text.AddContent(33, StatusSummary)));
            body.CloseComponent();

            body.OpenComponent<MudDivider>(35);
            body.AddComponentParameter(36, "Class", "my-3");
            body.CloseComponent();

            body.OpenComponent<MudStack>(38);
            body.AddComponentParameter(39, "Spacing", 1);
            body.AddAttribute(40, "ChildContent", (RenderFragment)(details =>
            {
                details.OpenComponent<MudText>(41);
                details.AddComponentParameter(42, "Typo", Typo.body2);
                // The localizer fills the connection text into the line's format argument.
                details.AddAttribute(43, "ChildContent", (RenderFragment)(text => text.AddContent(44, L["SyncConnectionLine", ConnectionText].Value)));
                details.CloseComponent();

                details.OpenComponent<MudText>(46);
                details.AddComponentParameter(47, "Typo", Typo.body2);
                details.AddAttribute(48, "ChildContent", (RenderFragment)(text => text.AddContent(49, L["SyncPhaseLine", PhaseText].Value)));
                details.CloseComponent();

                details.OpenComponent<MudText>(51);
                details.AddComponentParameter(52, "Typo", Typo.body2);
                // Without a snapshot the pending and conflict lines show 0.
                details.AddAttribute(53, "ChildContent", (RenderFragment)(text => text.AddContent(54, L["SyncPendingChangesLine", _status?.PendingChanges ?? 0].Value)));
                details.CloseComponent();

                details.OpenComponent<MudText>(56);
                details.AddComponentParameter(57, "Typo", Typo.body2);
                details.AddAttribute(58, "ChildContent", (RenderFragment)(text => text.AddContent(59, L["SyncConflictsLine", _status?.Conflicts ?? 0].Value)));
                details.CloseComponent();

                details.OpenComponent<MudText>(61);
                details.AddComponentParameter(62, "Typo", Typo.body2);
                details.AddAttribute(63, "ChildContent", (RenderFragment)(text => text.AddContent(64, L["SyncLastSuccessLine", LastSuccessText].Value)));
                details.CloseComponent();
            }));
            body.CloseComponent();

            // Progress is optional and is multiplied by 100 for the bar, so 0.42 becomes 42.
            if (_status?.Progress is { } progress)
            {
                body.OpenComponent<MudProgressLinear>(65);
                body.AddComponentParameter(66, "Value", progress * 100d);
                body.AddComponentParameter(67, "Color", Color.Primary);
                body.AddComponentParameter(68, "Class", "mt-3");
                body.CloseComponent();
            }

            // Unlike icon, color and summary, which only test LastError for null, the alert needs
            // non-whitespace text, so an empty error string colors the button as an error but
            // shows no alert.
            if (!string.IsNullOrWhiteSpace(_status?.LastError))
            {
                body.OpenComponent<MudAlert>(69);
                body.AddComponentParameter(70, "Severity", Severity.Error);
                body.AddComponentParameter(71, "Dense", true);
                body.AddComponentParameter(72, "Class", "mt-3");
                body.AddAttribute(73, "ChildContent", (RenderFragment)(alert => alert.AddContent(74, _status!.LastError)));
                body.CloseComponent();
            }

            body.OpenComponent<MudStack>(75);
            body.AddComponentParameter(76, "Row", true);
            body.AddComponentParameter(77, "Justify", (Justify?)Justify.FlexEnd);
            body.AddComponentParameter(78, "Class", "mt-4");
            body.AddAttribute(79, "ChildContent", (RenderFragment)(actions =>
            {
                // The review button only appears while at least one conflict exists.
                if ((_status?.Conflicts ?? 0) > 0)
                {
                    actions.OpenComponent<MudButton>(80);
                    actions.AddComponentParameter(81, "Variant", Variant.Text);
                    actions.AddComponentParameter(82, "Color", Color.Warning);
                    actions.AddComponentParameter(83, "Size", Size.Small);
                    actions.AddComponentParameter(84, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ReviewConflicts));
                    actions.AddAttribute(85, "ChildContent", (RenderFragment)(text => text.AddContent(86, L["SyncReviewConflicts", _status!.Conflicts].Value)));
                    actions.CloseComponent();
                }

                actions.OpenComponent<MudButton>(87);
                actions.AddComponentParameter(88, "Variant", Variant.Text);
                actions.AddComponentParameter(89, "Size", Size.Small);
                // Rebase and Sync now are disabled while a sync is running; a null status leaves
                // them enabled.
                actions.AddComponentParameter(90, "Disabled", _status?.IsRunning ?? false);
                actions.AddComponentParameter(91, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RebaseAsync));
                actions.AddAttribute(92, "ChildContent", (RenderFragment)(text => text.AddContent(93, L["SyncRebase"].Value)));
                actions.CloseComponent();

                actions.OpenComponent<MudButton>(95);
                actions.AddComponentParameter(96, "Variant", Variant.Filled);
                actions.AddComponentParameter(97, "Color", Color.Primary);
                actions.AddComponentParameter(98, "Size", Size.Small);
                actions.AddComponentParameter(99, "Disabled", _status?.IsRunning ?? false);
                actions.AddComponentParameter(100, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SyncAsync));
                actions.AddAttribute(101, "ChildContent", (RenderFragment)(text => text.AddContent(102, L["SyncNow"].Value)));
                actions.CloseComponent();
            }));
            body.CloseComponent();

            body.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// GetService returns null for unregistered services, which switches the component off instead
    /// of throwing.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _coordinator = Services.GetService<IClientSyncCoordinator>();
        _sessions = Services.GetService<IClientSessionManager>();
        if (_coordinator is null || _sessions is null)
        {
            return;
        }

        // Handlers are attached before the first fetch, so changes pushed while that fetch is
        // awaited still arrive.
        _coordinator.StatusChanged += OnStatusChanged;
        _sessions.SessionChanged += OnSessionChanged;
        await RefreshStatusAsync();
    }

    private async Task RefreshStatusAsync()
    {
        // Never display a snapshot captured for a different account context.
        _status = null;
        // The session reference is captured before the await so the result can be matched to the
        // session that requested it.
        var session = _sessions?.Current;
        if (_disposed || !CanSync || _coordinator is null)
        {
            return;
        }

        var status = await _coordinator.GetStatusAsync();
        // The result is kept only if the very same session object is still current. Example: the
        // fetch starts under session A, the user switches to B, and A's result is dropped while
        // B's change starts its own refresh.
        if (!_disposed && ReferenceEquals(session, _sessions?.Current))
        {
            _status = status;
        }
    }

    /// <summary>
    /// The event may be raised outside the renderer's context, so the work is moved onto it with
    /// InvokeAsync; the returned task is discarded.
    /// </summary>
    private void OnSessionChanged(object? sender, ClientSessionSnapshot session)
    {
        if (_disposed)
        {
            return;
        }

        _ = InvokeAsync(async () =>
        {
            await RefreshStatusAsync();
            // Disposal can happen during the awaited refresh, so the flag is checked again before
            // rerendering.
            if (!_disposed)
            {
                StateHasChanged();
            }
        });
    }

    /// <summary>
    /// The outcome is not read here; the coordinator reports progress and results through
    /// StatusChanged.
    /// </summary>
    private async Task SyncAsync()
    {
        if (_coordinator is not null && CanSync)
        {
            await _coordinator.SyncAsync();
        }
    }

    private async Task RebaseAsync()
    {
        if (_coordinator is not null && CanSync)
        {
            await _coordinator.RebaseAsync();
        }
    }

    /// <summary>
    /// Reads CanSync again so a stale popover cannot navigate after the session loses sync access.
    /// </summary>
    private void ReviewConflicts()
    {
        if (CanSync)
        {
            Navigation.NavigateTo("/sync/conflicts");
        }
    }

    /// <summary>
    /// A pushed snapshot is kept only while the current session allows sync, otherwise status is
    /// cleared; no session identity check is made here, unlike RefreshStatusAsync.
    /// </summary>
    private void OnStatusChanged(object? sender, ClientSyncStatus status)
    {
        if (_disposed)
        {
            return;
        }

        _status = CanSync ? status : null;
        // The field is written on the raising thread, and only the rerender goes through the
        // renderer's context.
        _ = InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// The flag is set before unsubscribing so that refreshes already in flight discard their
    /// results.
    /// </summary>
    public void Dispose()
    {
        _disposed = true;
        if (_coordinator is not null)
        {
            _coordinator.StatusChanged -= OnStatusChanged;
        }
        if (_sessions is not null)
        {
            _sessions.SessionChanged -= OnSessionChanged;
        }
    }
}
