namespace ValmeRex.Services.DTOs;

/// <summary>
/// One field of an examination section. FieldType is Text, TextArea, Number, Date, Bool, Select or
/// MultiSelect; Name keys its value in ExaminationDto.SectionFieldValues.
/// </summary>
public class SectionField
{
    public string Name { get; set; } = string.Empty;
    public string Label { get; set; } = string.Empty;
    public string FieldType { get; set; } = "Text";
    public List<string>? Options { get; set; }
    public bool Required { get; set; }
    public int? Lines { get; set; }
    public int ColSpan { get; set; } = 1;
    public string? Placeholder { get; set; }
    public string? Unit { get; set; }
    public double? Min { get; set; }
    public double? Max { get; set; }
    public double? Step { get; set; }
}
