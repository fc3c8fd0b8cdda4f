/*
 * Holds a diagnosis code with a description, category, parent code and version, which starts as
 * "ICD-10".
 */
namespace ValmeRex.Data.Models;

public class IcdCode : BaseEntity
{
    public string Code { get; set; }
    public string Description { get; set; }
    public string? Category { get; set; }
    public string IcdVersion { get; set; } = "ICD-10";
    public string? ParentCode { get; set; }
    /// <summary>
    /// IsActive starts true.
    /// </summary>
    public bool IsActive { get; set; } = true;
}
