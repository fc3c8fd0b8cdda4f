namespace ValmeRex.Services.DTOs;

public class PortalSummaryDto
{
    public string? Appointments { get; set; }
    public decimal Balance { get; set; }
    public string? Consents { get; set; }
    public string? Instalments { get; set; }
    public Guid PatientId { get; set; }
    public string PatientName { get; set; } = string.Empty;
    public string? PatientPhone { get; set; }
    public string? Requests { get; set; }
}
