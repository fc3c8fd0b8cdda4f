/*
 * Gathers the current tenant's WhatsApp state for one scope: the clinic profile comes from the
 * server database, while the messaging account and clinic-wide settings come from the clinic
 * database. GetBlockingReasonAsync runs the tenant, add-on, country and optional account checks in
 * order and returns the first failure as a message. Settings are stored as string rows whose keys
 * carry a "whatsapp." prefix and have no user, and they are parsed back with the DTO's defaults as
 * fallbacks. Clinic info is cached in an instance field and reused only while the tenant id still
 * matches.
 */
using System.Globalization;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Data.Tenancy;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Services.WhatsApp;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// The current tenant's messaging account, subscription state and settings.
/// The clinic's profile details are loaded on first use and cached per tenant.
/// </summary>
public sealed class WhatsAppClinicContext
{
    /// <summary>
    /// Bool and Int prepend this prefix, so callers pass short names to them; the consent-mode
    /// lookup spells out the full key instead.
    /// </summary>
    private const string SettingsPrefix = "whatsapp.";

    private readonly ClinicDbContext _context;
    private readonly ServerDbContext _serverContext;
    private readonly ITenantAccessor _tenantAccessor;
    private readonly IAddOnService _addOns;
    private readonly IWhatsAppTokenProtector _tokenProtector;

    /// <summary>
    /// Last resolved clinic; reused only when its TenantId equals the current one, otherwise
    /// reloaded and overwritten.
    /// </summary>
    private WhatsAppClinicInfo? _clinic;

    public WhatsAppClinicContext(
        ClinicDbContext context,
        ServerDbContext serverContext,
        ITenantAccessor tenantAccessor,
        IAddOnService addOns,
        IWhatsAppTokenProtector tokenProtector,
        IOptions<WhatsAppOptions> options)
    {
        _context = context;
        _serverContext = serverContext;
        _tenantAccessor = tenantAccessor;
        _addOns = addOns;
        _tokenProtector = tokenProtector;
        Options = options.Value;
    }

    public WhatsAppOptions Options { get; }

    public Guid? TenantId => _tenantAccessor.CurrentTenantId;

    public bool TokenEncryptionConfigured => _tokenProtector.IsConfigured;

    public async Task<WhatsAppClinicInfo?> GetClinicAsync(CancellationToken cancellationToken = default)
    {
        // Without a tenant nothing is queried or cached.
        if (TenantId is not { } tenantId)
        {
            return null;
        }

        if (_clinic is not null && _clinic.TenantId == tenantId)
        {
            return _clinic;
        }

        // A missing profile leaves profile null, so CountryCode ends up null and the time zone
        // falls back below.
        var profile = await _serverContext.ClinicProfiles
            .AsNoTracking()
            .Where(p => p.ClinicTenantId == tenantId)
            .Select(p => new { p.CountryCode, p.TimeZoneId })
            .FirstOrDefaultAsync(cancellationToken);

        var name = await _serverContext.Tenants
            .AsNoTracking()
            .Where(t => t.Id == tenantId)
            .Select(t => t.Name)
            .FirstOrDefaultAsync(cancellationToken);

        // Server local time is used when the profile is missing, its id is blank, or the id is
        // unknown on this machine.
        var timeZone = TimeZoneInfo.Local;
        if (!string.IsNullOrWhiteSpace(profile?.TimeZoneId)
            && TimeZoneInfo.TryFindSystemTimeZoneById(profile.TimeZoneId!, out var resolved))
        {
            timeZone = resolved;
        }

        // A missing tenant row gives an empty name; the assignment both caches and returns the
        // result.
        return _clinic = new WhatsAppClinicInfo(tenantId, name ?? string.Empty, profile?.CountryCode, timeZone);
    }

    /// <summary>
    /// Picks the most recently connected account that is neither soft-deleted nor Disconnected;
    /// every other status qualifies, and null means none.
    /// </summary>
    public Task<WhatsAppAccount?> GetAccountAsync(CancellationToken cancellationToken = default)
        => _context.WhatsAppAccounts
            .Where(a => !a.IsDeleted && a.Status != WhatsAppAccountStatus.Disconnected)
            .OrderByDescending(a => a.ConnectedAt)
            .FirstOrDefaultAsync(cancellationToken);

    /// <summary>True while the WhatsApp add-on is active for the current clinic.</summary>
    public async Task<bool> IsAddOnActiveAsync(CancellationToken cancellationToken = default)
        => TenantId is { } tenantId
            && await _addOns.IsActiveAsync(tenantId, "whatsapp", cancellationToken);

    /// <summary>When the WhatsApp add-on became active for the current clinic.</summary>
    public async Task<DateTime?> GetAddOnActiveSinceAsync(CancellationToken cancellationToken = default)
        => TenantId is { } tenantId
            ? await _addOns.GetActiveSinceAsync(tenantId, "whatsapp", cancellationToken)
            : null;

    /// <summary>The credentials to send with, or null when the token cannot be read.</summary>
    public WhatsAppAccess? GetAccess(WhatsAppAccount account)
    {
        // A null result means the stored token could not be read, so callers get null rather than
        // credentials.
        var token = _tokenProtector.Unprotect(account.AccessTokenProtected);

        return token is null
            ? null
            : new WhatsAppAccess(token, account.PhoneNumberId, account.BusinessAccountId);
    }

    /// <summary>
    /// The Protect counterpart to the Unprotect call in GetAccess.
    /// </summary>
    public string ProtectToken(string token) => _tokenProtector.Protect(token);

    /// <summary>
    /// Why no message may be sent for this clinic right now, or null when it may.
    /// </summary>
    public async Task<string?> GetBlockingReasonAsync(bool requireAccount, CancellationToken cancellationToken = default)
    {
        // Order matters: a clinic with the add-on active but no country gets the country message
        // even if it also lacks an account.
        if (TenantId is null)
        {
            return "No active tenant.";
        }

        if (!await IsAddOnActiveAsync(cancellationToken))
        {
            return "The WhatsApp add-on is not active for this clinic.";
        }

        var clinic = await GetClinicAsync(cancellationToken);
        // Clinic cannot be null here because the tenant was checked, so only a blank country
        // reaches this branch.
        if (string.IsNullOrWhiteSpace(clinic?.CountryCode))
        {
            return "Set the clinic's country in the clinic profile first.";
        }

        if (!Options.IsCountryAllowed(clinic.CountryCode))
        {
            return "WhatsApp messaging is not available in the clinic's country.";
        }

        // The account query runs only when the caller asks for it.
        if (requireAccount && await GetAccountAsync(cancellationToken) is null)
        {
            return "Connect a WhatsApp number first.";
        }

        return null;
    }

    public async Task<WhatsAppSettingsDto> GetSettingsAsync(CancellationToken cancellationToken = default)
    {
        // Soft-deleted rows are skipped; if two live rows share a key, ToDictionaryAsync throws.
        var values = await _context.UserSettings
            .AsNoTracking()
            .Where(s => !s.IsDeleted && s.UserId == null && s.Key.StartsWith(SettingsPrefix))
            .ToDictionaryAsync(s => s.Key, s => s.Value, cancellationToken);

        // A fresh DTO supplies the fallbacks, so missing or unreadable values follow its initial
        // property values.
        var defaults = new WhatsAppSettingsDto();

        // ConsentMode uses Enum.TryParse, which accepts the exact member names written by
        // SaveSettingsAsync and also numeric strings.
        return new WhatsAppSettingsDto
        {
            SendConfirmations = Bool(values, "sendConfirmations", defaults.SendConfirmations),
            SendReminders = Bool(values, "sendReminders", defaults.SendReminders),
            ReminderHoursBefore = Int(values, "reminderHoursBefore", defaults.ReminderHoursBefore),
            SecondReminderHoursBefore = Int(values, "secondReminderHoursBefore", defaults.SecondReminderHoursBefore),
            SendCancellations = Bool(values, "sendCancellations", defaults.SendCancellations),
            ConsentMode = Enum.TryParse<WhatsAppConsentMode>(values.GetValueOrDefault("whatsapp.consentMode"), out var mode)
                ? mode
                : defaults.ConsentMode,
            NotifyStaffOnInbound = Bool(values, "notifyStaffOnInbound", defaults.NotifyStaffOnInbound),
            SaveMediaToDocuments = Bool(values, "saveMediaToDocuments", defaults.SaveMediaToDocuments),
        };
    }

    public async Task SaveSettingsAsync(WhatsAppSettingsDto settings, CancellationToken cancellationToken = default)
    {
        // bool.ToString writes "True" or "False", which bool.TryParse in Bool reads back; integers
        // use the invariant culture to match Int.
        var values = new Dictionary<string, string>
        {
            [SettingsPrefix + "sendConfirmations"] = settings.SendConfirmations.ToString(),
            [SettingsPrefix + "sendReminders"] = settings.SendReminders.ToString(),
            [SettingsPrefix + "reminderHoursBefore"] = settings.ReminderHoursBefore.ToString(CultureInfo.InvariantCulture),
            [SettingsPrefix + "secondReminderHoursBefore"] = settings.SecondReminderHoursBefore.ToString(CultureInfo.InvariantCulture),
            [SettingsPrefix + "sendCancellations"] = settings.SendCancellations.ToString(),
            [SettingsPrefix + "consentMode"] = settings.ConsentMode.ToString(),
            [SettingsPrefix + "notifyStaffOnInbound"] = settings.NotifyStaffOnInbound.ToString(),
            [SettingsPrefix + "saveMediaToDocuments"] = settings.SaveMediaToDocuments.ToString(),
        };

        var keys = values.Keys.ToList();
        // Unlike the read, this query includes soft-deleted rows, so earlier deleted rows are
        // revived rather than duplicated.
        var existing = await _context.UserSettings
            .Where(s => s.UserId == null && keys.Contains(s.Key))
            .ToListAsync(cancellationToken);

        foreach (var (key, value) in values)
        {
            // Linear search over the few loaded rows, once per key.
            var setting = existing.FirstOrDefault(s => s.Key == key);
            if (setting is null)
            {
                // New rows leave UserId unset, which marks them as clinic-wide settings that
                // GetSettingsAsync will read.
                _context.UserSettings.Add(new UserSetting { Key = key, Value = value });
                continue;
            }

            setting.Value = value;
            // Clears a soft delete so the read side sees the value again.
            setting.IsDeleted = false;
        }

        // All inserts and updates are committed in one save.
        await _context.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// For example "True" gives true, while a missing value or "yes" gives the fallback.
    /// </summary>
    private static bool Bool(Dictionary<string, string> values, string key, bool fallback)
        => bool.TryParse(values.GetValueOrDefault(SettingsPrefix + key), out var value) ? value : fallback;

    /// <summary>
    /// For example "24" gives 24, while "1,000" fails under NumberStyles.Integer and gives the
    /// fallback.
    /// </summary>
    private static int Int(Dictionary<string, string> values, string key, int fallback)
        => int.TryParse(values.GetValueOrDefault(SettingsPrefix + key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value)
            ? value
            : fallback;
}
