namespace ValmeRex.Services.DTOs;

/// <summary>
/// A template-defined numeric vital such as intraocular pressure; Name keys its value in
/// ExaminationDto.CustomVitalValues.
/// </summary>
public class CustomVitalConfig
{
    public string Name { get; set; } = string.Empty;
    public string Label { get; set; } = string.Empty;
    public string? Unit { get; set; }
    public double? Min { get; set; }
    public double? Max { get; set; }
    public double? Step { get; set; }
}
