/*
 * A named medication category carrying an optional description.
 */
namespace ValmeRex.Data.Models
{
    public class MedicationType : NamedEntity
    {
        public string? Description { get; set; }
    }
}
