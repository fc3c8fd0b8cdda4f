/*
 * Describes a user-defined form and its Fields; IsPublished and IsActive both start false.
 */
namespace ValmeRex.Data.Models;

public class CustomForm : NamedEntity
{
    public string? Description { get; set; }
    public string? Specialty { get; set; }
    public bool IsPublished { get; set; }
    public CustomFormType FormType { get; set; }
    /// <summary>
    /// Fields starts as an empty list.
    /// </summary>
    public ICollection<FormField> Fields { get; set; } = new List<FormField>();
    public bool IsActive { get; set; }
}
