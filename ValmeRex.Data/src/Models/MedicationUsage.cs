/*
 * A named usage entry with an optional code and instruction text.
 */
namespace ValmeRex.Data.Models
{
    public class MedicationUsage : NamedEntity
    {
        public string? Code { get; set; }
        public string? Instructions { get; set; }
    }
}
