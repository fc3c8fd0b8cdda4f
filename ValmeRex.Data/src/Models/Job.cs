/*
 * A named job entry with an optional free-text description.
 */
namespace ValmeRex.Data.Models;

public class Job : NamedEntity
{
    public string? Description { get; set; }
}
