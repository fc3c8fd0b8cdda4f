/*
 * Describes an examination template: its vital-sign configuration and its sections as JSON
 * strings, a clinic type, a default coding system and a default follow-up in days. The
 * create-or-update shape is identical apart from a nullable Id.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class ExaminationTemplateDto
{
    public Guid Id { get; set; }
    public string? VitalSignsConfigJson { get; set; }
    public string? SectionsJson { get; set; }
    public string Name { get; set; } = string.Empty;
    public ClinicType ClinicType { get; set; }
    public CodingSystem DefaultCodingSystem { get; set; }
    public int DefaultFollowUpDays { get; set; }
}

public class ExaminationTemplateCreateUpdateDto
{
    public Guid? Id { get; set; }
    public string? VitalSignsConfigJson { get; set; }
    public string? SectionsJson { get; set; }
    public string Name { get; set; } = string.Empty;
    public ClinicType ClinicType { get; set; }
    public CodingSystem DefaultCodingSystem { get; set; }
    public int DefaultFollowUpDays { get; set; }
}
