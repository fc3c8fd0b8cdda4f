/*
 * Defines one field of a CustomForm: its key, label, type, required flag, hints and default value.
 * Options and validation rules are kept as JSON, along with a section and a sort order.
 */
namespace ValmeRex.Data.Models;

public class FormField : BaseEntity
{
    public Guid FormId { get; set; }
    public string FieldKey { get; set; } = string.Empty;
    public string Label { get; set; } = string.Empty;
    public FormFieldType FieldType { get; set; }
    public bool IsRequired { get; set; }
    public string? Placeholder { get; set; }
    public string? HelpText { get; set; }
    public string? DefaultValue { get; set; }
    public string? OptionsJson { get; set; }
    public string? ValidationRulesJson { get; set; }
    public string? Section { get; set; }
    /// <summary>
    /// SortOrder starts at 0, so fields left unset share a position.
    /// </summary>
    public int SortOrder { get; set; }

    public virtual CustomForm? Form { get; set; }
}
