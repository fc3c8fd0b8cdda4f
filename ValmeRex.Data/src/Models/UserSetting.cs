namespace ValmeRex.Data.Models;

/// <summary>
/// A key/value setting; a null UserId marks a clinic-wide setting.
/// </summary>
public class UserSetting : BaseEntity
{
    public Guid? UserId { get; set; }
    public string Key { get; set; } = string.Empty;
    public string? Value { get; set; }
}
