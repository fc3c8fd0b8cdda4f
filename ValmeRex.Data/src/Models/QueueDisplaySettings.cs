namespace ValmeRex.Data.Models;

/// <summary>
/// Queue display settings row; the code reads no columns beyond the base ones.
/// </summary>
public class QueueDisplaySettings : BaseEntity
{
}
