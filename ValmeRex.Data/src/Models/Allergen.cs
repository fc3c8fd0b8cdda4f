/*
 * An allergen with a category and an optional description, built on NamedEntity.
 */
namespace ValmeRex.Data.Models;

public class Allergen : NamedEntity
{
    public AllergenCategory Category { get; set; }
    public string? Description { get; set; }
}
