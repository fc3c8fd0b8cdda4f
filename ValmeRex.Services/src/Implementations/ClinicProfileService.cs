/*
 * Manages a tenant's clinic setup: its profile, the modules it can use, its examination templates
 * and the custom fields shown on its forms. Almost every method reads the current tenant from
 * ITenantAccessor and scopes its queries to it. With no active tenant, most methods return null,
 * an empty list or a Failure. Saving a profile first validates the request, then seeds default
 * patient custom fields and, for dental clinics, a starter price list in the same change set
 * before one SaveChangesAsync. The profile's enabled modules are never stored; each read rebuilds
 * them from the clinic-type baseline, the subscription plan's allowance and any active add-ons.
 */
using System.Text.Json;
using ClinicModules = ValmeRex.Data.Models.ClinicModules;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Data.Tenancy;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Dental;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Exposes profile, module, template and custom-field operations through one shared DbContext, so
/// entities added by one helper are saved by the caller's SaveChangesAsync.
/// </summary>
public class ClinicProfileService : ValmeRex.Services.Interfaces.ValmeRexProfileService
{
    private readonly ServerDbContext _context;
    private readonly ITenantAccessor _tenantAccessor;
    /// <summary>
    /// Supplies the per-clinic-type baseline module lists and display names that
    /// GetEffectiveModulesAsync and GetClinicTypesAsync build on.
    /// </summary>
    private readonly ValmeRex.Services.Interfaces.ValmeRexTypeModuleConfigurationService _clinicTypeModules;

    public ClinicProfileService(
        ServerDbContext context,
        ITenantAccessor tenantAccessor,
        ValmeRex.Services.Interfaces.ValmeRexTypeModuleConfigurationService clinicTypeModules)
    {
        _context = context;
        _tenantAccessor = tenantAccessor;
        _clinicTypeModules = clinicTypeModules;
    }

    /// <summary>
    /// The current tenant's profile, or null when there is no active tenant or none has been
    /// configured yet. The Tenant and ExaminationTemplate navigations are included for display.
    /// </summary>
    public async Task<ClinicProfileDto?> GetCurrentProfileAsync(CancellationToken cancellationToken = default)
    {
        var tenantId = _tenantAccessor.CurrentTenantId;
        if (tenantId == null) return null;

        var profile = await _context.ClinicProfiles
            .Include(p => p.Tenant)
            .Include(p => p.ExaminationTemplate)
            .FirstOrDefaultAsync(p => p.ClinicTenantId == tenantId, cancellationToken);
        return profile == null ? null : await MapProfileToDtoAsync(profile, cancellationToken);
    }

    /// <summary>
    /// Creates or updates the current tenant's profile (a tenant has at most one). EnabledModules
    /// come from the picked ClinicType; currency, country and time zone must be one of the listed values.
    /// </summary>
    public async Task<OperationResult<ClinicProfileDto>> SaveProfileAsync(ClinicProfileCreateUpdateDto dto, CancellationToken cancellationToken = default)
    {
        var tenantId = _tenantAccessor.CurrentTenantId;
        if (tenantId == null) return OperationResult<ClinicProfileDto>.Failure("No active tenant.");
        // Enum.IsDefined rejects integers cast to ClinicType that match no declared member, such
        // as a raw 999 from a client.
        if (!Enum.IsDefined(dto.ClinicType)) return OperationResult<ClinicProfileDto>.Failure("Invalid clinic type.");

        // A blank code is allowed and clears the stored currency, but a non-blank code that
        // Normalize cannot match fails the save; the country check below works the same way.
        var currency = ClinicCurrencies.Normalize(dto.CurrencyCode);
        if (!string.IsNullOrWhiteSpace(dto.CurrencyCode) && currency == null)
            return OperationResult<ClinicProfileDto>.Failure("Choose a currency from the list.");

        var country = ClinicCountries.Normalize(dto.CountryCode);
        if (!string.IsNullOrWhiteSpace(dto.CountryCode) && country == null)
            return OperationResult<ClinicProfileDto>.Failure("Choose a country from the list.");

        // The id is trimmed and then checked against the host's time zone list; a blank value
        // stores null.
        var timeZone = string.IsNullOrWhiteSpace(dto.TimeZoneId) ? null : dto.TimeZoneId.Trim();
        if (timeZone != null && !TimeZoneInfo.TryFindSystemTimeZoneById(timeZone, out _))
            return OperationResult<ClinicProfileDto>.Failure("Choose a time zone from the list.");

        if (dto.ExaminationTemplateId.HasValue)
        {
            // This lookup also accepts the ids of built-in default templates, as well as shared
            // and tenant-owned stored ones, and the template must belong to the requested clinic
            // type.
            var template = await GetExaminationTemplateByIdAsync(dto.ExaminationTemplateId.Value, cancellationToken);
            if (template == null) return OperationResult<ClinicProfileDto>.Failure("Examination template not found.");
            if (template.ClinicType != dto.ClinicType)
                return OperationResult<ClinicProfileDto>.Failure("Select an examination template for the chosen clinic type.");
        }

        if (dto.ConsultationServiceId is { } serviceId && serviceId != Guid.Empty)
        {
            // Must be an existing, active service — never trust a raw id from the client.
            var serviceExists = await _context.MedicalServices
                .AnyAsync(s => s.Id == serviceId && !s.IsDeleted && s.IsActive, cancellationToken);

            if (!serviceExists)
                return OperationResult<ClinicProfileDto>.Failure("The consultation service was not found.");
        }

        // Every check above runs before the profile is loaded or created, so a rejected request
        // leaves the context untouched.
        var profile = await _context.ClinicProfiles
            .Include(p => p.Tenant)
            .FirstOrDefaultAsync(p => p.ClinicTenantId == tenantId, cancellationToken);
        if (profile == null)
        {
            // A new profile sets both ClinicTenantId and TenantId to the current tenant; a tenant
            // gets at most one profile because this path only runs when the lookup found none.
            profile = new ClinicProfile { ClinicTenantId = tenantId.Value, TenantId = tenantId };
            _context.ClinicProfiles.Add(profile);
        }

        profile.ClinicType = dto.ClinicType;
        // Modules are recomputed from clinic type, plan and add-ons on every read, so any stored
        // list is cleared.
        profile.EnabledModulesJson = null;
        // The id is kept only when a non-deleted stored template, shared or owned by this tenant,
        // has it; otherwise null is stored, so a built-in default's id that passed the check above
        // ends up as null.
        profile.ExaminationTemplateId = dto.ExaminationTemplateId != null
            && await _context.ExaminationTemplates.AnyAsync(
                t => t.Id == dto.ExaminationTemplateId && !t.IsDeleted && (t.TenantId == null || t.TenantId == tenantId), cancellationToken)
                ? dto.ExaminationTemplateId
                : null;
        // Unset billing model and coding system fall back to the clinic type's defaults.
        profile.BillingModel = dto.BillingModel ?? ClinicModules.GetDefaultBillingModel(dto.ClinicType);
        profile.CodingSystem = dto.CodingSystem ?? ClinicModules.GetDefaultCodingSystem(dto.ClinicType);
        // Tri-state: a null id leaves the current consultation service unchanged, Guid.Empty
        // clears it, and any other value, already checked to be an existing active service,
        // replaces it.
        if (dto.ConsultationServiceId is { } requestedServiceId)
            profile.ConsultationServiceId = requestedServiceId == Guid.Empty ? null : requestedServiceId;
        profile.CurrencyCode = currency;
        profile.CountryCode = country;
        profile.TimeZoneId = timeZone;
        // Defaults when the request omits a value: 15-minute slots, walk-ins allowed, and a
        // guardian required only for Pediatric clinics.
        profile.DefaultSlotDurationMinutes = dto.DefaultSlotDurationMinutes ?? 15;
        profile.AllowWalkIns = dto.AllowWalkIns ?? true;
        profile.RequiresGuardian = dto.RequiresGuardian
            ?? dto.ClinicType == ClinicType.Pediatric;
        profile.BookingConfigJson = dto.BookingConfigJson;

        // The seeding helpers only add entities to the context, so the profile and its seed data
        // are written together by the SaveChangesAsync below.
        await EnsureDefaultPatientCustomFieldsAsync(tenantId.Value, dto.ClinicType, cancellationToken);

        if (dto.ClinicType == ClinicType.Dental)
            await EnsureDentalPriceListAsync(tenantId.Value, cancellationToken);

        await _context.SaveChangesAsync(cancellationToken);

        // Loading the references after the save fills Tenant for a newly created profile and the
        // ExaminationTemplate name, which MapProfileToDtoAsync reads.
        await _context.Entry(profile).Reference(p => p.Tenant).LoadAsync(cancellationToken);
        if (profile.ExaminationTemplateId != null)
            await _context.Entry(profile).Reference(p => p.ExaminationTemplate).LoadAsync(cancellationToken);

        return OperationResult<ClinicProfileDto>.Success(await MapProfileToDtoAsync(profile, cancellationToken));
    }

    /// <summary>
    /// Modules enabled for the current clinic, as UI feature keys. The ClinicType baseline is
    /// intersected with the tenant's subscription-plan allowance (a null or unparsable allowance
    /// falls back to the baseline) and joined with active add-on modules. Without a profile the
    /// General clinic type is used.
    /// </summary>
    public async Task<string[]> GetEnabledModulesAsync(CancellationToken cancellationToken = default)
    {
        var tenantId = _tenantAccessor.CurrentTenantId;
        // Casting to ClinicType? lets a missing profile come back as null and fall back to
        // GeneralPractice, instead of turning into the enum's default value. SingleOrDefaultAsync
        // throws if a tenant has more than one profile.
        var clinicType = tenantId == null
            ? ClinicType.GeneralPractice
            : await _context.ClinicProfiles
                .Where(profile => profile.ClinicTenantId == tenantId)
                .Select(profile => (ClinicType?)profile.ClinicType)
                .SingleOrDefaultAsync(cancellationToken) ?? ClinicType.GeneralPractice;

        return await GetEffectiveModulesAsync(clinicType, tenantId, cancellationToken);
    }

    public async Task<bool> IsModuleEnabledAsync(string moduleName, CancellationToken cancellationToken = default)
    {
        var modules = await GetEnabledModulesAsync(cancellationToken);
        // The comparison ignores case, matching the comparer used when the module set is built.
        return modules.Contains(moduleName, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The subscription plan's module allowance for the current tenant, or null when there is no
    /// active tenant, no plan or no readable allowance.
    /// </summary>
    public async Task<string[]?> GetAllowedModulesAsync(CancellationToken cancellationToken = default)
    {
        var tenantId = _tenantAccessor.CurrentTenantId;
        return tenantId is null ? null : await GetAllowedModulesForTenantAsync(tenantId.Value, cancellationToken);
    }

    /// <summary>
    /// Returns null when there is no subscription, no plan, a blank allowance, malformed JSON or
    /// the JSON literal null. A valid empty array "[]" is returned as an empty array, and
    /// intersecting with it removes every baseline module.
    /// </summary>
    private async Task<string[]?> GetAllowedModulesForTenantAsync(Guid tenantId, CancellationToken cancellationToken)
    {
        // FirstOrDefaultAsync with no ordering takes whichever subscription row the database
        // returns first.
        var subscription = await _context.TenantSubscriptions
            .Include(s => s.SubscriptionPlan)
            .FirstOrDefaultAsync(s => s.ClinicTenantId == tenantId, cancellationToken);

        var modulesJson = subscription?.SubscriptionPlan?.EnabledModulesJson;
        if (string.IsNullOrWhiteSpace(modulesJson)) return null;

        try { return JsonSerializer.Deserialize<string[]>(modulesJson); }
        catch { return null; }
    }

    /// <summary>
    /// DefaultModules is the raw configured list for each type; it is not filtered for add-on,
    /// retired or unfinished modules or for the plan, unlike GetEffectiveModulesAsync.
    /// </summary>
    public async Task<IEnumerable<ClinicTypeInfoDto>> GetClinicTypesAsync(CancellationToken cancellationToken = default)
    {
        return (await _clinicTypeModules.GetAllAsync(cancellationToken)).Select(configuration => new ClinicTypeInfoDto
        {
            ClinicType = configuration.ClinicType,
            Name = configuration.ClinicTypeName,
            DefaultModules = configuration.EnabledModules,
            DefaultBillingModel = ClinicModules.GetDefaultBillingModel(configuration.ClinicType),
            DefaultCodingSystem = ClinicModules.GetDefaultCodingSystem(configuration.ClinicType),
        });
    }

    /// <summary>Every template applicable to the current tenant: shared templates (TenantId null) plus the tenant's own.</summary>
    public async Task<IEnumerable<ExaminationTemplateDto>> GetExaminationTemplatesAsync(CancellationToken cancellationToken = default)
    {
        // MapTemplateToDto runs on each row in memory as the final projection after SQL has
        // filtered and sorted.
        var stored = await _context.ExaminationTemplates
            .Where(t => !t.IsDeleted && (t.TenantId == null || t.TenantId == _tenantAccessor.CurrentTenantId))
            .OrderBy(t => t.ClinicType)
            .ThenBy(t => t.Name)
            .Select(t => MapTemplateToDto(t))
            .ToListAsync(cancellationToken);

        // Bundled, built-in starting points are available in code even when the database has not
        // been seeded yet. A stored template with the same ClinicType replaces the fallback.
        foreach (var fallback in ExaminationTemplateDefaults.GetAll())
        {
            // A fallback is skipped when any stored template, shared or tenant-owned, has its
            // ClinicType, so one stored dental template hides the built-in dental default.
            if (stored.Any(template => template.ClinicType == fallback.ClinicType)) continue;
            stored.Add(MapTemplateToDto(fallback));
        }

        // The list is sorted again because fallbacks were appended after the sorted query results.
        return stored
            .OrderBy(template => template.ClinicType)
            .ThenBy(template => template.Name)
            .ToList();
    }

    /// <summary>One template, visible to the current tenant (own or shared).</summary>
    public async Task<ExaminationTemplateDto?> GetExaminationTemplateByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var template = await _context.ExaminationTemplates
            .FirstOrDefaultAsync(t => t.Id == id && !t.IsDeleted && (t.TenantId == null || t.TenantId == _tenantAccessor.CurrentTenantId), cancellationToken);
        // When no visible stored row matches, the built-in defaults are searched by id, so default
        // ids resolve even on an unseeded database.
        template ??= ExaminationTemplateDefaults.GetAll().FirstOrDefault(t => t.Id == id);
        return template == null ? null : MapTemplateToDto(template);
    }

    /// <summary>
    /// The template the current clinic has selected on its profile, falling back to the model's
    /// default for that clinic type when nothing is selected (so the examination page always
    /// loads). A selected template that has since been archived also falls back, rather than
    /// leaving the page without a structure. Null when there is no active tenant.
    /// </summary>
    public async Task<ExaminationTemplateDto?> GetActiveExaminationTemplateAsync(CancellationToken cancellationToken = default)
    {
        var tenantId = _tenantAccessor.CurrentTenantId;
        if (tenantId == null) return null;

        var profile = await _context.ClinicProfiles
            .FirstOrDefaultAsync(p => p.ClinicTenantId == tenantId, cancellationToken);

        // A selected template is used only if it still resolves through
        // GetExaminationTemplateByIdAsync; a deleted or out-of-scope id drops through to the
        // clinic type's best match.
        if (profile?.ExaminationTemplateId is { } selectedId)
        {
            var selected = await GetExaminationTemplateByIdAsync(selectedId, cancellationToken);
            if (selected != null) return selected;
        }

        // Without a profile, the GeneralPractice structure is served.
        var clinicType = profile?.ClinicType ?? ClinicType.GeneralPractice;

        // Prefer a tenant-specific template for this clinic type, then a shared one.
        var stored = await _context.ExaminationTemplates
            .Where(t => !t.IsDeleted && t.ClinicType == clinicType
                && (t.TenantId == null || t.TenantId == tenantId))
            .OrderByDescending(t => t.TenantId == tenantId)
            .ThenBy(t => t.Id)
            .FirstOrDefaultAsync(cancellationToken);

        return MapTemplateToDto(stored ?? ExaminationTemplateDefaults.GetDefault(clinicType));
    }

    /// <summary>
    /// Creates or updates a template for the current tenant. A template is validated as
    /// parseable JSON (vital signs config + the dynamic sections document) before it is
    /// stored, so a saved template is always one the renderer can interpret.
    /// </summary>
    public async Task<OperationResult<ExaminationTemplateDto>> SaveExaminationTemplateAsync(ExaminationTemplateCreateUpdateDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // Parsing is only a validation step and its result is discarded; it runs before any
            // entity is loaded, so invalid JSON leaves the database unchanged.
            ExaminationTemplateContent.Parse(new ExaminationTemplateDto
            {
                VitalSignsConfigJson = dto.VitalSignsConfigJson,
                SectionsJson = dto.SectionsJson,
            });
        }
        catch (Exception ex) when (ex is JsonException or InvalidOperationException)
        {
            return OperationResult<ExaminationTemplateDto>.Failure(ex.Message);
        }

        ExaminationTemplate template;
        // Updates are limited to templates whose TenantId equals the current tenant, so shared
        // templates are not edited here. A missing template is thrown as
        // InvalidOperationException, not returned as a Failure, so callers see an exception.
        if (dto.Id.HasValue && dto.Id.Value != Guid.Empty)
        {
            var tenantId = _tenantAccessor.CurrentTenantId;
            template = await _context.ExaminationTemplates
                .FirstOrDefaultAsync(t => t.Id == dto.Id.Value && t.TenantId == tenantId, cancellationToken)
                ?? throw new InvalidOperationException("Template not found.");
        }
        else
        {
            // New templates are owned by the current tenant and become visible to it through the
            // TenantId filters in the read methods.
            template = new ExaminationTemplate { TenantId = _tenantAccessor.CurrentTenantId };
            _context.ExaminationTemplates.Add(template);
        }

        template.Name = dto.Name;
        template.ClinicType = dto.ClinicType;
        template.VitalSignsConfigJson = dto.VitalSignsConfigJson;
        template.SectionsJson = dto.SectionsJson;
        template.DefaultCodingSystem = dto.DefaultCodingSystem;
        template.DefaultFollowUpDays = dto.DefaultFollowUpDays;

        await _context.SaveChangesAsync(cancellationToken);
        return OperationResult<ExaminationTemplateDto>.Success(MapTemplateToDto(template));
    }

    /// <summary>Deletes a template, blocked if it is selected on a clinic profile.</summary>
    public async Task<OperationResult> DeleteExaminationTemplateAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var tenantId = _tenantAccessor.CurrentTenantId;
        var template = await _context.ExaminationTemplates
            .FirstOrDefaultAsync(t => t.Id == id && t.TenantId == tenantId, cancellationToken);
        if (template == null) return OperationResult.Failure("Template not found.");

        // The in-use check looks at every clinic profile, not only the current tenant's.
        var selected = await _context.ClinicProfiles.AnyAsync(p => p.ExaminationTemplateId == id, cancellationToken);
        if (selected) return OperationResult.Failure("Template is in use by a clinic profile.");

        // The row is removed, not marked IsDeleted, unlike the soft-delete flag the read queries
        // filter on.
        _context.ExaminationTemplates.Remove(template);
        await _context.SaveChangesAsync(cancellationToken);
        return OperationResult.Success();
    }

    /// <summary>Custom field definitions for the current tenant, optionally filtered to one entity type.</summary>
    public async Task<IEnumerable<CustomFieldDefinitionDto>> GetCustomFieldDefinitionsAsync(CustomFieldEntityType? entityType = null, CancellationToken cancellationToken = default)
    {
        var tenantId = _tenantAccessor.CurrentTenantId;
        if (tenantId == null) return Array.Empty<CustomFieldDefinitionDto>();
        var query = _context.CustomFieldDefinitions.Where(d => d.TenantId == tenantId);
        // Without a filter, definitions of every entity type are returned, grouped by EntityType,
        // then Section, then DisplayOrder.
        if (entityType.HasValue)
            query = query.Where(d => d.EntityType == entityType.Value);
        return await query.OrderBy(d => d.EntityType).ThenBy(d => d.Section).ThenBy(d => d.DisplayOrder)
            .Select(d => MapDefinitionToDto(d)).ToListAsync(cancellationToken);
    }

    /// <summary>Creates or updates a custom field definition for the current tenant.</summary>
    public async Task<OperationResult<CustomFieldDefinitionDto>> SaveCustomFieldDefinitionAsync(CustomFieldDefinitionCreateUpdateDto dto, CancellationToken cancellationToken = default)
    {
        var tenantId = _tenantAccessor.CurrentTenantId;
        if (tenantId == null) return OperationResult<CustomFieldDefinitionDto>.Failure("No active tenant.");

        CustomFieldDefinition definition;
        // Guid.Empty is treated like a missing id and creates a new definition; a known id that
        // belongs to another tenant throws InvalidOperationException.
        if (dto.Id.HasValue && dto.Id.Value != Guid.Empty)
        {
            definition = await _context.CustomFieldDefinitions
                .FirstOrDefaultAsync(d => d.Id == dto.Id.Value && d.TenantId == tenantId, cancellationToken)
                ?? throw new InvalidOperationException("Custom field definition not found.");
        }
        else
        {
            // On create, a tenant may not have two definitions with the same EntityType and
            // FieldName; the match is evaluated by the database.
            var exists = await _context.CustomFieldDefinitions.AnyAsync(
                d => d.TenantId == tenantId && d.EntityType == dto.EntityType && d.FieldName == dto.FieldName, cancellationToken);
            if (exists)
                return OperationResult<CustomFieldDefinitionDto>.Failure($"A custom field '{dto.FieldName}' already exists for {dto.EntityType}.");

            definition = new CustomFieldDefinition { TenantId = tenantId };
            _context.CustomFieldDefinitions.Add(definition);
        }

        definition.EntityType = dto.EntityType;
        definition.FieldName = dto.FieldName;
        definition.FieldLabel = dto.FieldLabel;
        definition.FieldType = dto.FieldType;
        // Options are stored as a JSON string array; null stores null and an empty list stores
        // "[]".
        definition.OptionsJson = dto.Options != null ? JsonSerializer.Serialize(dto.Options) : null;
        definition.IsRequired = dto.IsRequired;
        definition.DisplayOrder = dto.DisplayOrder;
        definition.Section = dto.Section;
        definition.IsActive = dto.IsActive;

        await _context.SaveChangesAsync(cancellationToken);
        return OperationResult<CustomFieldDefinitionDto>.Success(MapDefinitionToDto(definition));
    }

    /// <summary>Deletes a custom field definition of the current tenant.</summary>
    public async Task<OperationResult> DeleteCustomFieldDefinitionAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var tenantId = _tenantAccessor.CurrentTenantId;
        if (tenantId == null) return OperationResult.Failure("No active tenant.");

        var definition = await _context.CustomFieldDefinitions
            .FirstOrDefaultAsync(d => d.Id == id && d.TenantId == tenantId, cancellationToken);
        if (definition == null) return OperationResult.Failure("Custom field definition not found.");

        _context.CustomFieldDefinitions.Remove(definition);
        await _context.SaveChangesAsync(cancellationToken);
        return OperationResult.Success();
    }

    /// <summary>
    /// The active custom field definitions for an entity, each paired with the entity's current
    /// stored value (null when unset) — ready to drive a dynamic form.
    /// </summary>
    public async Task<IEnumerable<CustomFieldValueDto>> GetCustomFieldValuesAsync(CustomFieldEntityType entityType, Guid entityId, CancellationToken cancellationToken = default)
    {
        // Inactive definitions are left out, so their stored values are not returned even though
        // the rows remain.
        var tenantId = _tenantAccessor.CurrentTenantId;
        if (tenantId == null) return Array.Empty<CustomFieldValueDto>();

        var definitions = await _context.CustomFieldDefinitions
            .Where(d => d.TenantId == tenantId && d.EntityType == entityType && d.IsActive)
            .OrderBy(d => d.Section).ThenBy(d => d.DisplayOrder)
            .ToListAsync(cancellationToken);

        var definitionIds = definitions.Select(d => d.Id).ToList();
        // Values are fetched in one query for all active definitions of this entity rather than
        // one query per field.
        var values = await _context.CustomFieldValues
            .Where(v => v.EntityId == entityId && definitionIds.Contains(v.DefinitionId))
            .ToListAsync(cancellationToken);
        // Each definition is expected to have at most one value row for the entity; ToDictionary
        // throws if two share a DefinitionId.
        var valueLookup = values.ToDictionary(v => v.DefinitionId, v => v.Value);

        return definitions.Select(d => new CustomFieldValueDto
        {
            DefinitionId = d.Id,
            FieldName = d.FieldName,
            FieldLabel = d.FieldLabel,
            FieldType = d.FieldType,
            Value = valueLookup.GetValueOrDefault(d.Id),
            Options = DeserializeOptions(d.OptionsJson),
            IsRequired = d.IsRequired,
            Section = d.Section,
        });
    }

    /// <summary>
    /// Saves custom field values for an entity: updates existing value rows and inserts new ones
    /// for non-null values. Values for definitions outside the current tenant are skipped.
    /// </summary>
    public async Task<OperationResult> SaveCustomFieldValuesAsync(IEnumerable<CustomFieldValueSaveDto> values, CancellationToken cancellationToken = default)
    {
        var tenantId = _tenantAccessor.CurrentTenantId;
        if (tenantId == null) return OperationResult.Failure("No active tenant.");

        // Each entry costs two queries, one for the definition's tenant and one for an existing
        // value; all changes are written by the single SaveChangesAsync after the loop.
        foreach (var dto in values)
        {
            var definition = await _context.CustomFieldDefinitions
                .AnyAsync(d => d.Id == dto.DefinitionId && d.TenantId == tenantId, cancellationToken);
            // Definitions that are unknown or belong to another tenant are skipped silently, so
            // the method still returns Success.
            if (!definition) continue;

            var existing = await _context.CustomFieldValues
                .FirstOrDefaultAsync(v => v.DefinitionId == dto.DefinitionId && v.EntityId == dto.EntityId, cancellationToken);

            if (existing != null)
            {
                // An existing row is overwritten even with null, so clearing a field keeps its row
                // with a null value.
                existing.Value = dto.Value;
            }
            else if (dto.Value != null)
            {
                _context.CustomFieldValues.Add(new CustomFieldValue
                {
                    TenantId = tenantId,
                    DefinitionId = dto.DefinitionId,
                    EntityId = dto.EntityId,
                    Value = dto.Value,
                });
            }
        }

        await _context.SaveChangesAsync(cancellationToken);
        return OperationResult.Success();
    }

    /// <summary>
    /// The effective module set for a clinic: the ClinicType baseline, intersected with the
    /// tenant's subscription-plan allowance when the tenant is known, joined with the tenant's
    /// active add-on modules. A null allowance leaves the baseline untouched.
    /// </summary>
    private async Task<string[]> GetEffectiveModulesAsync(ValmeRex.Data.Models.ClinicType clinicType, Guid? tenantId, CancellationToken cancellationToken)
    {
        // Add-on, retired and unfinished modules never come from the clinic-type baseline.
        var configuredModules = (await _clinicTypeModules.GetEnabledModulesAsync(clinicType, cancellationToken))
            .Except(ClinicModules.AddOnModules, StringComparer.OrdinalIgnoreCase)
            .Except(ClinicModules.RetiredModules, StringComparer.OrdinalIgnoreCase)
            .Except(ClinicModules.UnfinishedModules, StringComparer.OrdinalIgnoreCase)
            .ToArray();

        // With no tenant there is no plan or add-on to consult, so the filtered baseline is
        // returned as is.
        if (tenantId == null) return configuredModules;

        var planModules = await GetAllowedModulesForTenantAsync(tenantId.Value, cancellationToken);
        var effective = planModules == null
            ? configuredModules
            : configuredModules.Intersect(planModules, StringComparer.OrdinalIgnoreCase).ToArray();

        var addOnModules = await GetActiveAddOnModulesAsync(tenantId.Value, cancellationToken);
        // Union keeps the order of the effective modules and drops add-ons already present,
        // ignoring case.
        return effective.Union(addOnModules, StringComparer.OrdinalIgnoreCase).ToArray();
    }

    /// <summary>
    /// Modules granted by the tenant's add-on purchases that are not deleted and active right now,
    /// limited to the known add-on modules. Distinct, in first-seen order.
    /// </summary>
    private async Task<string[]> GetActiveAddOnModulesAsync(Guid tenantId, CancellationToken cancellationToken)
    {
        // Rows are read without tracking because they are only inspected; the Include loads each
        // purchase's product for AddOnRules.Modules.
        var purchases = await _context.TenantAddOns.AsNoTracking()
            .Include(a => a.AddOnProduct)
            .Where(a => a.ClinicTenantId == tenantId && !a.IsDeleted)
            .ToListAsync(cancellationToken);

        // One timestamp is taken so that every purchase is judged against the same moment.
        var now = DateTime.UtcNow;
        return purchases
            .Where(a => AddOnRules.IsActive(a, now))
            .SelectMany(a => AddOnRules.Modules(a.AddOnProduct))
            .Where(module => ClinicModules.AddOnModules.Contains(module, StringComparer.OrdinalIgnoreCase))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    /// <summary>
    /// EnabledModules is recomputed on each call from type, plan and add-ons; TenantName becomes
    /// empty and ExaminationTemplateName null when those navigations were not loaded.
    /// </summary>
    private async Task<ClinicProfileDto> MapProfileToDtoAsync(ClinicProfile p, CancellationToken cancellationToken)
    {
        return new ClinicProfileDto
        {
            Id = p.Id,
            ClinicTenantId = p.ClinicTenantId,
            TenantName = p.Tenant?.Name ?? string.Empty,
            ClinicType = p.ClinicType,
            EnabledModules = await GetEffectiveModulesAsync(p.ClinicType, p.ClinicTenantId, cancellationToken),
            ExaminationTemplateId = p.ExaminationTemplateId,
            ExaminationTemplateName = p.ExaminationTemplate?.Name,
            BillingModel = p.BillingModel,
            CodingSystem = p.CodingSystem,
            ConsultationServiceId = p.ConsultationServiceId,
            CurrencyCode = p.CurrencyCode,
            CountryCode = p.CountryCode,
            TimeZoneId = p.TimeZoneId,
            DefaultSlotDurationMinutes = p.DefaultSlotDurationMinutes,
            AllowWalkIns = p.AllowWalkIns,
            RequiresGuardian = p.RequiresGuardian,
            BookingConfigJson = p.BookingConfigJson,
        };
    }

    private static ExaminationTemplateDto MapTemplateToDto(ExaminationTemplate t) => new()
    {
        Id = t.Id,
        Name = t.Name,
        ClinicType = t.ClinicType,
        VitalSignsConfigJson = t.VitalSignsConfigJson,
        SectionsJson = t.SectionsJson,
        DefaultCodingSystem = t.DefaultCodingSystem,
        DefaultFollowUpDays = t.DefaultFollowUpDays,
    };

    private static CustomFieldDefinitionDto MapDefinitionToDto(CustomFieldDefinition d) => new()
    {
        Id = d.Id,
        EntityType = d.EntityType,
        FieldName = d.FieldName,
        FieldLabel = d.FieldLabel,
        FieldType = d.FieldType,
        Options = DeserializeOptions(d.OptionsJson),
        IsRequired = d.IsRequired,
        DisplayOrder = d.DisplayOrder,
        Section = d.Section,
        IsActive = d.IsActive,
        SubscriptionPlanId = d.SubscriptionPlanId,
    };

    /// <summary>
    /// Turns a JSON string array into an array; blank input, malformed JSON and the literal null
    /// all give null.
    /// </summary>
    private static string[]? DeserializeModules(string? json)
    {
        if (string.IsNullOrWhiteSpace(json)) return null;
        try { return JsonSerializer.Deserialize<string[]>(json); }
        catch { return null; }
    }

    /// <summary>
    /// Same parsing as for modules: blank, malformed or null JSON gives null, so a damaged
    /// OptionsJson shows as no options rather than an error.
    /// </summary>
    private static string[]? DeserializeOptions(string? json)
    {
        if (string.IsNullOrWhiteSpace(json)) return null;
        try { return JsonSerializer.Deserialize<string[]>(json); }
        catch { return null; }
    }

    /// <summary>Seeds the built-in dental price list when the clinic has no services yet.</summary>
    private async Task EnsureDentalPriceListAsync(Guid tenantId, CancellationToken cancellationToken)
    {
        // Global query filters are bypassed, so the tenant and deletion conditions are stated
        // here; any non-deleted service, including an inactive one, stops the seeding.
        var anyExisting = await _context.MedicalServices.IgnoreQueryFilters()
            .AnyAsync(s => s.TenantId == tenantId && !s.IsDeleted, cancellationToken);
        if (anyExisting) return;

        // Each default becomes an active service with a zero price; the rows are only added to the
        // context and are saved by SaveProfileAsync.
        foreach (var (code, name, category, minutes) in DentalPriceList.Defaults)
        {
            _context.MedicalServices.Add(new MedicalService
            {
                TenantId = tenantId,
                Code = code,
                Name = name,
                Category = category,
                DurationMinutes = minutes,
                Price = 0m,           // price is entered per clinic; the catalogue ships placeholders
                IsActive = true,
            });
        }
    }

    /// <summary>
    /// Seeds the suggested patient custom fields for the clinic type on save, idempotently: only
    /// defaults whose FieldName isn't already a patient field for this tenant are added.
    /// </summary>
    private async Task EnsureDefaultPatientCustomFieldsAsync(Guid tenantId, ClinicType clinicType, CancellationToken cancellationToken)
    {
        // Clinic types without suggestions return an empty list, so nothing is queried or added.
        var defaults = GetDefaultPatientCustomFields(clinicType);
        if (defaults.Count == 0) return;

        var existingNames = await _context.CustomFieldDefinitions
            .Where(d => d.TenantId == tenantId && d.EntityType == CustomFieldEntityType.Patient)
            .Select(d => d.FieldName)
            .ToListAsync(cancellationToken);
        // Names are compared ignoring case, so an existing "birthweight" field blocks the
        // "BirthWeight" default.
        var existingSet = existingNames.ToHashSet(StringComparer.OrdinalIgnoreCase);

        // New fields go after the tenant's last patient field. Example: a highest DisplayOrder of
        // 4 gives the new fields 5 and 6; with no patient fields the start is 0, so they get 1 and
        // 2.
        var displayOrder = (await _context.CustomFieldDefinitions
            .Where(d => d.TenantId == tenantId && d.EntityType == CustomFieldEntityType.Patient)
            .MaxAsync(d => (int?)d.DisplayOrder, cancellationToken)) ?? 0;

        foreach (var field in defaults)
        {
            // Only the missing defaults are added, so saving the profile again or switching back
            // to a type adds no duplicates.
            if (existingSet.Contains(field.FieldName)) continue;

            displayOrder++;
            _context.CustomFieldDefinitions.Add(new CustomFieldDefinition
            {
                TenantId = tenantId,
                EntityType = CustomFieldEntityType.Patient,
                FieldName = field.FieldName,
                FieldLabel = field.FieldLabel,
                FieldType = field.FieldType,
                OptionsJson = field.Options != null ? JsonSerializer.Serialize(field.Options) : null,
                IsRequired = field.IsRequired,
                DisplayOrder = displayOrder,
                Section = field.Section,
                IsActive = true,
            });
        }
    }

    /// <summary>
    /// The suggested patient fields for each clinic type; none sets IsRequired, so every seeded
    /// field is optional.
    /// </summary>
    private static List<DefaultCustomField> GetDefaultPatientCustomFields(ClinicType clinicType) => clinicType switch
    {
        ClinicType.Dental =>
        [
            new("LastDentalVisitDate", "Last Dental Visit Date", CustomFieldType.Date, "Dental"),
            new("DentalAnxietyLevel", "Dental Anxiety Level", CustomFieldType.Select, "Dental", Options: new[] { "Low", "Moderate", "High" }),
        ],
        ClinicType.Ophthalmology =>
        [
            new("WearGlasses", "Wear Glasses", CustomFieldType.Bool, "Vision"),
            new("ContactLensUser", "Contact Lens User", CustomFieldType.Bool, "Vision"),
        ],
        ClinicType.Pediatric =>
        [
            new("BirthWeight", "Birth Weight", CustomFieldType.Number, "Birth"),
            new("GestationalAge", "Gestational Age", CustomFieldType.Number, "Birth"),
            new("APGARScore", "APGAR Score", CustomFieldType.Number, "Birth"),
        ],
        _ => [],
    };

    /// <summary>
    /// The seed shape for one default patient field; IsRequired defaults to false and Options to
    /// null, which is stored as null OptionsJson.
    /// </summary>
    private sealed record DefaultCustomField(
        string FieldName,
        string FieldLabel,
        CustomFieldType FieldType,
        string Section,
        bool IsRequired = false,
        string[]? Options = null);
}
