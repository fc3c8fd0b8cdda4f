/*
 * Stores and reads, for each clinic type, which modules are enabled, kept as a JSON string array
 * in a row keyed by clinic type. When no row exists or the stored JSON fails to parse, reads fall
 * back to ClinicModules defaults. Reads and writes both filter module names against the canonical
 * list built from ClinicModules.ModuleGroups, and return them in that list's order. UpdateAsync
 * validates the input, then inserts or updates the row through the shared context in a single
 * SaveChangesAsync call.
 */
using System.Text.Json;
using ValmeRex.Data;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public sealed class ClinicTypeModuleConfigurationService : ValmeRexTypeModuleConfigurationService
{
    /// <summary>
    /// Modules from all groups, deduplicated case-insensitively in first-seen order; this order is
    /// the canonical output order everywhere below.
    /// </summary>
    private static readonly string[] AllModules = ClinicModules.ModuleGroups
        .SelectMany(group => group.Modules)
        .Distinct(StringComparer.OrdinalIgnoreCase)
        .ToArray();

    private readonly ServerDbContext _context;

    public ClinicTypeModuleConfigurationService(ServerDbContext context)
    {
        _context = context;
    }

    public async Task<IReadOnlyList<ClinicTypeModuleConfigurationDto>> GetAllAsync(
        CancellationToken cancellationToken = default)
    {
        // ToDictionaryAsync throws if two rows share a clinic type, so at most one row per type is
        // expected.
        var configured = await _context.ClinicTypeModuleConfigurations
            .AsNoTracking()
            .ToDictionaryAsync(item => item.ClinicType, cancellationToken);

        // Every enum value gets an entry, even when it has no stored row.
        return Enum.GetValues<ClinicType>()
            .Select(clinicType => new ClinicTypeModuleConfigurationDto
            {
                ClinicType = clinicType,
                EnabledModules = configured.TryGetValue(clinicType, out var item)
                    ? Deserialize(item.EnabledModulesJson, clinicType)
                    : ClinicModules.GetDefaultModules(clinicType)
            })
            .ToArray();
    }

    public async Task<string[]> GetEnabledModulesAsync(ClinicType clinicType, CancellationToken cancellationToken = default)
    {
        var json = await _context.ClinicTypeModuleConfigurations
            .AsNoTracking()
            .Where(item => item.ClinicType == clinicType)
            .Select(item => item.EnabledModulesJson)
            .SingleOrDefaultAsync(cancellationToken);

        // Null means no row. A stored empty array is not null, so it yields no modules rather than
        // the defaults.
        return json is null ? ClinicModules.GetDefaultModules(clinicType) : Deserialize(json, clinicType);
    }

    public async Task<OperationResult<ClinicTypeModuleConfigurationDto>> UpdateAsync(
        ClinicType clinicType,
        IEnumerable<string> enabledModules,
        CancellationToken cancellationToken = default)
    {
        if (!Enum.IsDefined(clinicType))
        {
            return OperationResult<ClinicTypeModuleConfigurationDto>.Failure("Invalid clinic type.");
        }

        // Drops blank names and collapses case variants, so "Lab", "lab" and " " leave one entry.
        var requested = enabledModules
            .Where(module => !string.IsNullOrWhiteSpace(module))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        // Unknown names are reported in sorted order, and nothing is saved.
        var unknown = requested.Except(AllModules, StringComparer.OrdinalIgnoreCase).Order().ToArray();
        if (unknown.Length > 0)
        {
            return OperationResult<ClinicTypeModuleConfigurationDto>.Failure(
                $"Unknown modules: {string.Join(", ", unknown)}.");
        }

        // Preserve canonical module order so persisted configuration remains deterministic.
        var normalized = AllModules.Where(requested.Contains).ToArray();

        var configuration = await _context.ClinicTypeModuleConfigurations
            .SingleOrDefaultAsync(item => item.ClinicType == clinicType, cancellationToken);

        // A new row is added only when none exists; otherwise the tracked entity is changed in
        // place.
        if (configuration is null)
        {
            configuration = new ClinicTypeModuleConfiguration { ClinicType = clinicType };
            _context.ClinicTypeModuleConfigurations.Add(configuration);
        }

        configuration.EnabledModulesJson = JsonSerializer.Serialize(normalized);
        configuration.UpdatedAt = DateTime.UtcNow;

        await _context.SaveChangesAsync(cancellationToken);

        return OperationResult<ClinicTypeModuleConfigurationDto>.Success(new ClinicTypeModuleConfigurationDto
        {
            ClinicType = clinicType,
            EnabledModules = normalized
        });
    }

    private static string[] Deserialize(string json, ClinicType clinicType)
    {
        try
        {
            // A JSON null literal becomes an empty set. Stored names missing from the canonical
            // list are dropped silently, and only a JsonException falls back to the defaults.
            var values = (JsonSerializer.Deserialize<string[]>(json) ?? [])
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            return AllModules.Where(values.Contains).ToArray();
        }
        catch (JsonException)
        {
            return ClinicModules.GetDefaultModules(clinicType);
        }
    }
}
