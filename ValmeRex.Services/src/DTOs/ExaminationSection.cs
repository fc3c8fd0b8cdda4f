namespace ValmeRex.Services.DTOs;

/// <summary>
/// One section of an examination template's SectionsJson: its fields laid out in Columns columns.
/// </summary>
public class ExaminationSection
{
    public string Name { get; set; } = string.Empty;
    public int DisplayOrder { get; set; }
    public int Columns { get; set; } = 1;
    public List<SectionField> Fields { get; set; } = new();
}
