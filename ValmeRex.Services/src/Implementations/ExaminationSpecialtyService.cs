/*
 * Stores and reads back examination specialty data (the chosen template, custom vital readings and
 * template section fields) as tenant-scoped custom field definitions and values whose field names
 * carry a shared prefix. StageValuesAsync resolves a template, validates the submitted values
 * against it, then adds or updates definition and value rows on the context without saving them.
 * LoadValuesAsync does the reverse for a batch of examination DTOs. It rebuilds their template id
 * and value dictionaries from the stored rows and attaches dental procedures read with the server
 * catalog context.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Data.Tenancy;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public sealed class ExaminationSpecialtyService : IExaminationSpecialtyService
{
    private DbContext _db;
    private ValmeRexProfileService _profiles;
    private ITenantAccessor _tenants;
    /// <summary>
    /// Optional; only LoadValuesAsync needs it, and it throws when this is absent.
    /// </summary>
    private ServerDbContext? _serverDb;

    public ExaminationSpecialtyService(
        DbContext context,
        ValmeRexProfileService profiles,
        ITenantAccessor tenants,
        ServerDbContext? serverContext = null)
    {
        _db = context;
        _profiles = profiles;
        _tenants = tenants;
        _serverDb = serverContext;
    }

    /// <summary>
    /// Both methods find their rows by this prefix. Vitals and section fields add "v:" or "s:", so
    /// vital "pulse" is stored as "specialty:v:pulse".
    /// </summary>
    private const string Prefix = "specialty:";
    private const string TemplateKey = Prefix + "template";
    private const string VitalPrefix = Prefix + "v:";
    private const string SectionPrefix = Prefix + "s:";

    public async Task StageValuesAsync(
        Guid examinationId,
        ExaminationCreateUpdateDto dto,
        CancellationToken cancellationToken)
    {
        // Nothing is written when online-only relationships are preserved, or when no template id
        // and no values were sent.
        if (dto.PreserveOnlineOnlyRelationships ||
            (dto.ExaminationTemplateId is null && dto.CustomVitalValues.Count == 0 && dto.SectionFieldValues.Count == 0))
        {
            return;
        }

        var tenantId = _tenants.CurrentTenantId ?? throw new InvalidOperationException("No active tenant.");
        // An explicit template id wins; otherwise the tenant's active template is used.
        var template = dto.ExaminationTemplateId is { } templateId
            ? await _profiles.GetExaminationTemplateByIdAsync(templateId, cancellationToken)
            : await _profiles.GetActiveExaminationTemplateAsync(cancellationToken);
        if (template is null)
        {
            throw new InvalidOperationException("Examination template not found.");
        }

        var content = ExaminationTemplateContent.Parse(template);
        content.ValidateValues(dto);

        // Load this exam's existing provenance rows so a resubmitted (edited) exam
        // updates values in place rather than duplicating them.
        var definitions = await _db.Set<CustomFieldDefinition>()
            .Where(d => d.TenantId == tenantId && d.EntityType == CustomFieldEntityType.Examination && d.FieldName.StartsWith(Prefix))
            .ToDictionaryAsync(d => d.FieldName, cancellationToken);
        // Keyed by definition id so Upsert can find this exam's existing row for a field; this
        // holds all of the exam's values, not only specialty ones.
        var values = await _db.Set<CustomFieldValue>()
            .Where(v => v.TenantId == tenantId && v.EntityId == examinationId)
            .ToDictionaryAsync(v => v.DefinitionId, cancellationToken);

        // A key passes if the current template defines it or a definition from an earlier template
        // still exists, so values for fields since dropped from the template can still be edited.
        if (dto.CustomVitalValues.Keys.Any(k =>
                !content.Vitals.CustomVitals.Any(v => v.Name == k) && !definitions.ContainsKey(VitalPrefix + k))
            || dto.SectionFieldValues.Keys.Any(k =>
                !content.Sections.SelectMany(s => s.Fields).Any(f => f.Name == k) && !definitions.ContainsKey(SectionPrefix + k)))
        {
            throw new InvalidOperationException("Unknown specialty field.");
        }
        // Texts over 4000 characters and NaN or infinite readings are rejected before any row is
        // added.
        if (dto.SectionFieldValues.Values.Any(v => v?.Length > 4000) || dto.CustomVitalValues.Values.Any(v => !double.IsFinite(v)))
        {
            throw new InvalidOperationException("Invalid specialty field value.");
        }

        // A new definition goes into both the context and the local dictionary so later keys reuse
        // it. An existing value row is overwritten, even with null, while a null value with no
        // existing row creates nothing.
        void Upsert(string key, string label, string? section, CustomFieldType type, string value)
        {
            if (!definitions.TryGetValue(key, out var definition))
            {
                definition = new CustomFieldDefinition
                {
                    TenantId = tenantId,
                    EntityType = CustomFieldEntityType.Examination,
                    FieldName = key,
                    FieldLabel = label,
                    FieldType = type,
                    Section = section
                };
                _db.Add(definition);
                definitions.Add(key, definition);
            }

            if (values.TryGetValue(definition.Id, out var existing))
            {
                existing.Value = value;
                return;
            }

            if (value is not null)
            {
                var row = new CustomFieldValue
                {
                    TenantId = tenantId,
                    EntityId = examinationId,
                    Definition = definition,
                    DefinitionId = definition.Id,
                    Value = value
                };
                _db.Add(row);
                values.Add(definition.Id, row);
            }
        }

        // The template id is staged as text so that loading can restore which template the exam
        // used.
        Upsert(TemplateKey, "Examination template", "Specialty", CustomFieldType.Text, template.Id.ToString());
        foreach (var (name, value) in dto.CustomVitalValues)
        {
            var field = content.Vitals.CustomVitals.FirstOrDefault(v => v.Name == name);
            // Template fields get a fresh label with unit, e.g. "Pulse" and "bpm" give "Pulse
            // (bpm)"; otherwise the stored label is reused, which the unknown-field check
            // guarantees exists.
            var label = field is null
                ? definitions[VitalPrefix + name].FieldLabel
                : string.IsNullOrEmpty(field.Unit) ? field.Label : $"{field.Label} ({field.Unit})";
            // Invariant culture stores 36.6 as "36.6" whatever the server culture, matching the
            // invariant parse in LoadValuesAsync.
            Upsert(VitalPrefix + name, label, "Vital signs", CustomFieldType.Number, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
        foreach (var (name, value) in dto.SectionFieldValues)
        {
            var section = content.Sections.FirstOrDefault(s => s.Fields.Any(f => f.Name == name));
            var field = section?.Fields.First(f => f.Name == name);
            // The section falls back from the template's section to the stored one, then to
            // "Specialty"; a field type string that names no CustomFieldType becomes Text.
            Upsert(SectionPrefix + name, field?.Label ?? definitions[SectionPrefix + name].FieldLabel,
                section?.Name ?? definitions[SectionPrefix + name].Section ?? "Specialty",
                field is not null && Enum.TryParse<CustomFieldType>(field.FieldType, out var type) ? type : CustomFieldType.Text, value);
        }
    }

    public async Task LoadValuesAsync(IReadOnlyCollection<ExaminationDto> examinations, CancellationToken cancellationToken)
    {
        // Unlike staging, a missing tenant is not rejected here.
        var tenantId = _tenants.CurrentTenantId;
        var ids = examinations.Select(e => e.Id).ToArray();
        var values = await _db.Set<CustomFieldValue>()
            .Include(v => v.Definition)
            .Where(v => v.TenantId == tenantId && ids.Contains(v.EntityId) && v.Definition.EntityType == CustomFieldEntityType.Examination && v.Definition.FieldName.StartsWith(Prefix))
            .ToListAsync(cancellationToken);
        // Exams with no stored rows get an empty group from the lookup, so their dictionaries come
        // out empty.
        var grouped = values.ToLookup(v => v.EntityId);
        // The server context is checked only after the value query has already run.
        var serverContext = _serverDb ?? throw new InvalidOperationException("No server catalog database is available.");
        var procedures = await DentalProcedureValues
            .LoadAsync(_db, serverContext, tenantId ?? Guid.Empty, ids, cancellationToken);

        foreach (var exam in examinations)
        {
            var rows = grouped[exam.Id];
            var template = rows.FirstOrDefault(v => v.Definition!.FieldName == TemplateKey)?.Value;
            // ExaminationTemplateId is left unchanged when no template row exists or its text is
            // not a Guid.
            if (Guid.TryParse(template, out var templateId))
            {
                exam.ExaminationTemplateId = templateId;
            }

            // The prefix is stripped, so "specialty:v:pulse" becomes key "pulse"; a stored value
            // that does not parse becomes 0.
            exam.CustomVitalValues = rows
                .Where(v => v.Definition!.FieldName.StartsWith(VitalPrefix))
                .ToDictionary(v => v.Definition!.FieldName[VitalPrefix.Length..],
                    v => double.TryParse(v.Value, System.Globalization.CultureInfo.InvariantCulture, out var number) ? number : 0);
            // Null stored section values come back as empty strings.
            exam.SectionFieldValues = rows
                .Where(v => v.Definition!.FieldName.StartsWith(SectionPrefix))
                .ToDictionary(v => v.Definition!.FieldName[SectionPrefix.Length..], v => v.Value ?? string.Empty);
            exam.DentalProcedures = procedures[exam.Id].ToList();
        }
    }
}
