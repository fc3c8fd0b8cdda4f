/*
 * Describes form fields, submissions and answers. A field has a key, label, type, required flag,
 * sort order and optional section, and holds its options and validation rules as JSON strings. A
 * submission links a form to an optional patient and submitter and holds a list of answers. Each
 * answer names a field by id and stores its value as text. The create shape adds an optional
 * examination id.
 */
namespace ValmeRex.Services.DTOs;

public class FormFieldDto
{
    public Guid Id { get; set; }
    public string FieldKey { get; set; } = string.Empty;
    public string Label { get; set; } = string.Empty;
    public string FieldType { get; set; } = string.Empty;
    public bool IsRequired { get; set; }
    public string? Placeholder { get; set; }
    public string? DefaultValue { get; set; }
    public string? OptionsJson { get; set; }
    public int SortOrder { get; set; }
    public string? Section { get; set; }
    public string? HelpText { get; set; }
    public Guid FormId { get; set; }
    public string? ValidationRulesJson { get; set; }
}

public class FormSubmissionDto
{
    public Guid Id { get; set; }
    public Guid FormId { get; set; }
    public string? FormName { get; set; }
    public Guid? PatientId { get; set; }
    public string? PatientName { get; set; }
    public Guid? SubmittedByUserId { get; set; }
    public DateTime SubmittedAt { get; set; }
    public string? Notes { get; set; }
    public List<FormAnswerDto> Answers { get; set; } = new();
}

public class FormSubmissionCreateDto
{
    public Guid FormId { get; set; }
    public Guid? PatientId { get; set; }
    public Guid? ExaminationId { get; set; }
    public Guid? SubmittedByUserId { get; set; }
    public string? Notes { get; set; }
    public List<FormAnswerDto> Answers { get; set; } = new();
}

public class FormAnswerDto
{
    public Guid Id { get; set; }
    public Guid FieldId { get; set; }
    public string? FieldLabel { get; set; }
    /// <summary>
    /// Stored as text whatever the field's type, so numeric or date answers must be parsed when
    /// they are read.
    /// </summary>
    public string? Value { get; set; }
}
