namespace ValmeRex.Reporting.Internal;

/// <summary>
/// Patient header of the immunization card.
/// </summary>
internal class ImmunizationCardRenderRow
{
    public string PatientName { get; set; } = string.Empty;
    public string PatientCode { get; set; } = string.Empty;
    public string? GenderName { get; set; }
    public int Age { get; set; }
    public DateTime BirthDate { get; set; }
}
