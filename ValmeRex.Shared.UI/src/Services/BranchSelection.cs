using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace ValmeRex.Shared.UI.Services;

/// <summary>
/// Which branch of a multi-branch clinic the staff member is working from for
/// this browser session.
///
/// Dormant while the module's setting is off, or while the clinic has a single
/// branch: there is nothing to filter on, and staff keep the clinic-wide view.
/// </summary>
public sealed class BranchSelection
{
    private readonly AppSessionState _session;
    private readonly IServiceProvider _services;
    private const string SettingKey = "session.branchId";

    private Task? _loading;

    public BranchSelection(AppSessionState session, IServiceProvider services)
    {
        _session = session;
        _services = services;
    }

    public IReadOnlyList<ClinicBranchDto> Branches { get; private set; } = Array.Empty<ClinicBranchDto>();

    /// <summary>Null means the whole clinic — the default.</summary>
    public Guid? SelectedBranchId { get; private set; }

    public ClinicBranchDto? SelectedBranch => Branches.FirstOrDefault(b => b.Id == SelectedBranchId);

    public bool HasBranches => Branches.Count > 1;

    public event Action? Changed;

    /// <summary>
    /// Loads at most once per instance, even when LoadAsync returned early because the module was
    /// off.
    /// </summary>
    public Task EnsureLoadedAsync() => _loading ??= LoadAsync();

    private async Task LoadAsync()
    {
        // Before a clinic profile is loaded, IsModuleEnabled returns true, so branches are
        // fetched.
        if (!_session.IsModuleEnabled("MultiBranch"))
        {
            return;
        }

        try
        {
            var branchService = _services.GetService<ValmeRexBranchService>();
            if (branchService is null)
            {
                return;
            }

            var branches = await Gated(() => branchService.GetActiveBranchesAsync());
            Branches = branches.Response ?? new List<ClinicBranchDto>();
            // With one branch or none, no saved selection is restored and Changed is not raised.
            if (!HasBranches)
            {
                return;
            }

            // Restore the user's saved branch when it is still active.
            var settings = _services.GetService<IUserSettingsService>();
            // A blank, unparsable or no-longer-active saved id keeps the whole-clinic view.
            if (settings is not null
                && Guid.TryParse(await Gated(() => settings.GetSettingAsync(SettingKey, _session.CurrentUser?.Id)), out var saved)
                && Branches.Any(b => b.Id == saved))
            {
                SelectedBranchId = saved;
            }

            Changed?.Invoke();
        }
        catch (Exception)
        {
            // Any failure empties the list, so HasBranches is false and Changed is not raised.
            Branches = Array.Empty<ClinicBranchDto>();
        }
    }

    public async Task SelectAsync(Guid? branchId)
    {
        // The selection applies for this session before saving, and a failed save is ignored.
        SelectedBranchId = branchId;
        Changed?.Invoke();

        // Persisted per user, never as a clinic-wide default.
        try
        {
            var settings = _services.GetService<IUserSettingsService>();
            if (settings is not null && _session.CurrentUser is { } user)
            {
                // A null branchId is saved as a null value, meaning the whole clinic.
                await Gated(async () => { await settings.SetSettingAsync(SettingKey, branchId?.ToString(), user.Id); return true; });
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// The shell loads branches while the page does its first load on the circuit's one DbContext,
    /// so each call waits its turn at the circuit's data gate, as the pages' calls do.
    /// </summary>
    private Task<T> Gated<T>(Func<Task<T>> call)
        => _services.GetService<CircuitDataGate>() is { } gate ? gate.RunAsync(call) : call();

    /// <summary>
    /// Whether a row recorded at <paramref name="branchId"/> belongs to the view
    /// currently selected. Rows that carry no branch show against the Main branch.
    /// </summary>
    public bool Includes(Guid? branchId)
        => SelectedBranchId is not { } selected
            || branchId == selected
            || (branchId is null && (SelectedBranch?.IsMainBranch ?? false));
}
