/*
 * A named chronic condition with an optional description.
 */
namespace ValmeRex.Data.Models;

public class Chronic : NamedEntity
{
    public string? Description { get; set; }
}
