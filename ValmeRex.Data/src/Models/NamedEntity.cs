namespace ValmeRex.Data.Models;

/// <summary>
/// An entity that carries a display name; each entity sets its own length.
/// </summary>
public abstract class NamedEntity : BaseEntity
{
    public string Name { get; set; } = string.Empty;
}
