using System.Globalization;
using System.Text.Json;
using ValmeRex.Services.DTOs;

namespace ValmeRex.Services;

/// <summary>
/// The parsed form of an examination template: its vital-signs configuration and its dynamic
/// sections. A new instance holds the standard vitals and no sections.
/// </summary>
public sealed class ExaminationTemplateContent
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    public VitalSignsConfig Vitals { get; private set; } = new();
    public List<ExaminationSection> Sections { get; private set; } = new();

    /// <summary>
    /// Parses both JSON documents of the template; blank JSON gives the defaults. Malformed JSON
    /// throws JsonException, and a document the renderer cannot use (a missing or repeated name,
    /// no columns) throws InvalidOperationException.
    /// </summary>
    public static ExaminationTemplateContent Parse(ExaminationTemplateDto template)
    {
        ArgumentNullException.ThrowIfNull(template);
        var content = new ExaminationTemplateContent();
        if (!string.IsNullOrWhiteSpace(template.VitalSignsConfigJson))
        {
            content.Vitals = JsonSerializer.Deserialize<VitalSignsConfig>(template.VitalSignsConfigJson, JsonOptions)
                ?? new VitalSignsConfig();
            content.Vitals.CustomVitals ??= new();
        }
        if (!string.IsNullOrWhiteSpace(template.SectionsJson))
        {
            content.Sections = JsonSerializer.Deserialize<List<ExaminationSection>>(template.SectionsJson, JsonOptions)
                ?? new List<ExaminationSection>();
        }
        content.Validate();
        return content;
    }

    /// <summary>
    /// Checks the examination's specialty values against this template: custom vitals inside their
    /// range, numbers, dates and yes/no values in their format, and choices among the options.
    /// Blank values mean "not recorded" and always pass; keys the template does not declare are
    /// left to the caller. Throws InvalidOperationException naming the first bad field.
    /// </summary>
    public void ValidateValues(ExaminationCreateUpdateDto dto)
    {
        ArgumentNullException.ThrowIfNull(dto);
        foreach (var (name, value) in dto.CustomVitalValues)
        {
            var vital = Vitals.CustomVitals.FirstOrDefault(v => v.Name == name);
            // 0 is the "not recorded" marker of the vitals form.
            if (vital is null || value == 0) continue;
            if ((vital.Min is { } min && value < min) || (vital.Max is { } max && value > max))
                throw new InvalidOperationException($"{vital.Label} must be between {vital.Min} and {vital.Max}.");
        }

        foreach (var (name, value) in dto.SectionFieldValues)
        {
            var field = Sections.SelectMany(s => s.Fields).FirstOrDefault(f => f.Name == name);
            if (field is null || string.IsNullOrEmpty(value)) continue;
            if (!IsValidValue(field, value))
                throw new InvalidOperationException($"The value of {field.Label} is not valid.");
        }
    }

    private static bool IsValidValue(SectionField field, string value)
    {
        switch (field.FieldType)
        {
            case "Number":
                return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number)
                    && double.IsFinite(number)
                    && (field.Min is not { } min || number >= min)
                    && (field.Max is not { } max || number <= max);
            case "Date":
                return DateTime.TryParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _);
            case "Bool":
                return value is "true" or "false";
            case "Select":
                return field.Options is null || field.Options.Count == 0 || field.Options.Contains(value);
            case "MultiSelect":
                return field.Options is null || field.Options.Count == 0
                    || value.Split('|', StringSplitOptions.RemoveEmptyEntries).All(field.Options.Contains);
            default:
                return true;
        }
    }

    private void Validate()
    {
        Sections ??= new();
        var vitalNames = new HashSet<string>(StringComparer.Ordinal);
        foreach (var vital in Vitals.CustomVitals)
        {
            if (vital is null || string.IsNullOrWhiteSpace(vital.Name))
                throw new InvalidOperationException("Every custom vital sign needs a name.");
            if (!vitalNames.Add(vital.Name))
                throw new InvalidOperationException($"The custom vital sign '{vital.Name}' appears more than once.");
            if (vital.Min is { } min && vital.Max is { } max && min > max)
                throw new InvalidOperationException($"The custom vital sign '{vital.Name}' has a minimum above its maximum.");
        }

        // Section names key the rendered sections and field names key the stored values, so
        // both must be unique.
        var sectionNames = new HashSet<string>(StringComparer.Ordinal);
        var fieldNames = new HashSet<string>(StringComparer.Ordinal);
        foreach (var section in Sections)
        {
            if (section is null || string.IsNullOrWhiteSpace(section.Name))
                throw new InvalidOperationException("Every section needs a name.");
            if (!sectionNames.Add(section.Name))
                throw new InvalidOperationException($"The section '{section.Name}' appears more than once.");
            if (section.Columns < 1)
                throw new InvalidOperationException($"The section '{section.Name}' needs at least one column.");
            section.Fields ??= new();
            foreach (var field in section.Fields)
            {
                if (field is null || string.IsNullOrWhiteSpace(field.Name))
                    throw new InvalidOperationException($"Every field of the section '{section.Name}' needs a name.");
                if (!fieldNames.Add(field.Name))
                    throw new InvalidOperationException($"The field '{field.Name}' appears more than once.");
            }
        }
    }
}
