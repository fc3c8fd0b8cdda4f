namespace ValmeRex.Data.Models;

/// <summary>
/// An outside dental laboratory that lab cases are sent to.
/// </summary>
public class DentalLab : NamedEntity
{
    public string? ContactName { get; set; }
    public string? Phone { get; set; }
    public string? Notes { get; set; }
    public bool IsActive { get; set; } = true;
}
