namespace ValmeRex.Data.Models;

/// <summary>
/// A staff user of the clinic database (the Users table); chat reads its names.
/// </summary>
public class User : BaseEntity
{
    public string Username { get; set; } = string.Empty;
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public bool IsActive { get; set; } = true;
}
