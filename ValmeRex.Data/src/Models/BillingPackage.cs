/*
 * Priced bundle of a set number of sessions, with optional validity in days and optional
 * restriction to one clinic type.
 */
namespace ValmeRex.Data.Models;

public class BillingPackage : NamedEntity
{
    public string? Description { get; set; }
    public int SessionCount { get; set; }
    public decimal Price { get; set; }
    public int? ValidityDays { get; set; }
    public ClinicType? ClinicType { get; set; }
    public bool IsActive { get; set; } = true;
}
