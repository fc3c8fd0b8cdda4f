using ValmeRex.Data.Tenancy;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Sync.Client.Session;
using Microsoft.Extensions.DependencyInjection;

namespace ValmeRex.Shared.UI.Services;

/// <summary>
/// Holds the signed-in user, selected tenant, clinic profile and token for the UI. It keeps the
/// TenantAccessor in step with them and raises Changed after each public update.
/// </summary>
public class AppSessionState : IDisposable
{
    private readonly TenantAccessor _tenantAccessor;
    private readonly IHostSessionBridge _hostSessionBridge;
    private readonly IServiceProvider _serviceProvider;
    private readonly HostMode _hostMode;
    private readonly IClientSessionManager? _clientSessionManager;
    private bool _isInitialized;
    private Task? _initTask;
    private TimeZoneInfo? _clinicTimeZone;
    private HashSet<string>? _enabledModulesCache;

    public AppSessionState(TenantAccessor tenantAccessor, IHostSessionBridge hostSessionBridge, IServiceProvider serviceProvider, HostMode hostMode)
    {
        _tenantAccessor = tenantAccessor;
        _hostSessionBridge = hostSessionBridge;
        _serviceProvider = serviceProvider;
        _hostMode = hostMode;

        // Subscribe to SessionChanged only on the Hybrid client.
        if (_hostMode.IsHybrid)
        {
            _clientSessionManager = _serviceProvider.GetService<IClientSessionManager>();
            if (_clientSessionManager is not null)
            {
                _clientSessionManager.SessionChanged += HandleClientSessionChanged;
            }
        }
    }

    public UserDto? CurrentUser { get; private set; }
    public TenantDto? SelectedTenant { get; private set; }
    public ClinicProfileDto? ClinicProfile { get; private set; }
    public string? Token { get; private set; }
    public bool IsAuthenticated => CurrentUser is not null;
    public event Action? Changed;

    /// <summary>
    /// Converts a UTC instant to the clinic's configured location time
    /// (see <see cref="ClinicProfileDto.TimeZoneId"/>), falling back to the
    /// viewing user's own clock when no valid zone is configured.
    /// </summary>
    /// <remarks>
    /// The server always stores timestamps as UTC, so they have to be converted
    /// for display — raw <c>Utc</c> values would render as another location's wall
    /// clock time.
    /// </remarks>
    public DateTime ToClinicTime(DateTime utc)
    {
        // Relabels Local or Unspecified values as UTC without shifting the clock, because
        // ConvertTimeFromUtc rejects a Local kind.
        utc = utc.Kind == DateTimeKind.Utc
            ? utc
            : DateTime.SpecifyKind(utc, DateTimeKind.Utc);
        // Reads the field once so the null check and the conversion use the same zone.
        var zone = _clinicTimeZone;
        return zone is not null
            ? TimeZoneInfo.ConvertTimeFromUtc(utc, zone)
            : utc.ToLocalTime();
    }

    /// <summary>
    /// True when the clinic-level module toggle for <paramref name="moduleName"/>
    /// is on. All modules default to enabled: when no profile has been loaded
    /// yet (not logged in, or still initializing) we don't lock anything out, so
    /// this only takes effect once the admin explicitly disables a module.
    /// </summary>
    public bool IsModuleEnabled(string moduleName)
        => _enabledModulesCache is null || _enabledModulesCache.Contains(moduleName);

    /// <summary>
    /// Concurrent callers share one init task. A failed attempt still sets _isInitialized in the
    /// finally, so later calls return a completed task and do not load again.
    /// </summary>
    public Task EnsureInitializedAsync()
        => _isInitialized ? Task.CompletedTask : _initTask ??= InitializeAsync();

    private async Task InitializeAsync()
    {
        try
        {
            // Ask the host bridge for the authenticated user and the selected tenant.
            var snapshot = await _hostSessionBridge.GetSessionSnapshotAsync();
            // A snapshot with no user leaves everything null, so the state counts as initialized
            // and signed out.
            if (snapshot?.User is not null)
            {
                CurrentUser = snapshot.User;
                SelectedTenant = snapshot.SelectedTenant;
                ApplyTenantContext(snapshot.User, snapshot.SelectedTenant);

                // Outside Hybrid mode, fetch the clinic profile so time zone and
                // module toggles are available.
                if (SelectedTenant is not null && !_hostMode.IsHybrid)
                {
                    // This lookup is optional. If the service is not registered, the profile stays
                    // null and every module reads as enabled.
                    var clinicProfileService = _serviceProvider.GetService<ValmeRexProfileService>();
                    if (clinicProfileService is not null)
                    {
                        var profile = await clinicProfileService.GetCurrentProfileAsync();
                        SetClinicProfileInternal(profile);
                    }
                }
            }
        }
        finally
        {
            // Set in finally so a throwing bridge or profile call still ends initialization.
            _isInitialized = true;
        }
    }

    /// <summary>
    /// Set current user after login and establish the tenant context. The tenant
    /// comes from the selected tenant or the user's own; otherwise Hybrid mode
    /// uses the built-in default tenant.
    /// </summary>
    public void SetCurrentUser(UserDto? user, string? token = null)
    {
        CurrentUser = user;
        Token = token;
        // Later EnsureInitializedAsync calls then return at once instead of loading the host
        // snapshot over this login.
        _isInitialized = true;
        _initTask = null;
        if (user is null)
        {
            SelectedTenant = null;
            SetClinicProfileInternal(null);
            // On sign-out, Hybrid mode falls back to the built-in default tenant; other modes
            // clear the tenant.
            _tenantAccessor.SetTenant(_hostMode.IsHybrid ? TenantConstants.DefaultTenantId : null, _hostMode.IsHybrid ? "default" : null);
        }
        else
        {
            // An already selected tenant takes precedence over the user's own tenant.
            ApplyTenantContext(user, SelectedTenant);
        }
        NotifyChanged();
    }

    /// <summary>
    /// Applies a complete host session — user and selected tenant — in one step,
    /// so no second round-trip is needed to establish the branch.
    /// </summary>
    public void ApplyHostSession(UserDto user, TenantDto? selectedTenant, string? token = null)
    {
        ArgumentNullException.ThrowIfNull(user);

        CurrentUser = user;
        SelectedTenant = selectedTenant;
        Token = token;
        _isInitialized = true;
        _initTask = null;
        // The old profile may belong to another tenant. Time zone and module toggles reset to
        // their defaults until SetClinicProfile supplies a new one.
        SetClinicProfileInternal(null);
        ApplyTenantContext(user, selectedTenant);
        NotifyChanged();
    }

    public void SetClinicProfile(ClinicProfileDto? profile)
    {
        SetClinicProfileInternal(profile);
        NotifyChanged();
    }

    private void SetClinicProfileInternal(ClinicProfileDto? profile)
    {
        ClinicProfile = profile;
        // A blank or unknown zone id yields null, so ToClinicTime falls back to the device clock
        // instead of throwing.
        _clinicTimeZone = !string.IsNullOrWhiteSpace(profile?.TimeZoneId)
            && TimeZoneInfo.TryFindSystemTimeZoneById(profile.TimeZoneId, out var zone)
                ? zone
                : null;
        // Names match case-insensitively, so "multibranch" finds "MultiBranch". An empty list
        // disables every module, unlike a null profile, which enables all.
        _enabledModulesCache = profile is null
            ? null
            : new HashSet<string>(profile.EnabledModules, StringComparer.OrdinalIgnoreCase);

        // Once a profile is loaded for the selected tenant, the workspace exists,
        // so clear the setup flag on the in-memory tenant.
        if (profile is not null
            && SelectedTenant is { RequiresSetup: true } tenant
            && tenant.Id == profile.ClinicTenantId)
        {
            // This changes the shared TenantDto instance in place, so every holder of that
            // reference sees the cleared flag.
            tenant.RequiresSetup = false;
            tenant.AccessMessage = null;
        }
    }

    public void SelectTenant(TenantDto tenant)
    {
        SelectedTenant = tenant;
        _isInitialized = true;
        _tenantAccessor.SetTenant(tenant.Id, tenant.Key);
        NotifyChanged();
    }

    public void Clear()
    {
        CurrentUser = null;
        SelectedTenant = null;
        SetClinicProfileInternal(null);
        Token = null;
        _isInitialized = true;
        _initTask = null;
        _tenantAccessor.SetTenant(_hostMode.IsHybrid ? TenantConstants.DefaultTenantId : null, _hostMode.IsHybrid ? "default" : null);
        NotifyChanged();
    }

    /// <summary>
    /// Precedence: the selected tenant first, then the user's own tenant when both id and key are
    /// present, then the Hybrid default or no tenant.
    /// </summary>
    private void ApplyTenantContext(UserDto user, TenantDto? selectedTenant)
    {
        if (selectedTenant is not null)
        {
            _tenantAccessor.SetTenant(selectedTenant.Id, selectedTenant.Key);
            return;
        }

        if (user.TenantId.HasValue && !string.IsNullOrWhiteSpace(user.TenantKey))
        {
            _tenantAccessor.SetTenant(user.TenantId.Value, user.TenantKey);
            return;
        }

        _tenantAccessor.SetTenant(_hostMode.IsHybrid ? TenantConstants.DefaultTenantId : null, _hostMode.IsHybrid ? "default" : null);
    }

    private void NotifyChanged()
    {
        Changed?.Invoke();
    }

    private void HandleClientSessionChanged(object? sender, ClientSessionSnapshot? snapshot)
    {
        if (snapshot is null)
        {
            // Local session was cleared: reset user, tenant and clinic profile.
            Clear();
            return;
        }

        // No token is passed here, so ApplyHostSession sets Token to null.
        ApplyHostSession(snapshot.User, snapshot.Tenant);
    }

    public void Dispose()
    {
        // The manager's event holds a reference to this instance until the handler is removed.
        if (_clientSessionManager is not null)
        {
            _clientSessionManager.SessionChanged -= HandleClientSessionChanged;
        }
    }
}
