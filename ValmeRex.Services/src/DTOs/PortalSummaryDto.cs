/*
 * Gathers one patient's portal view: name, phone and Balance, plus lists of appointments,
 * consents, instalments and requests. Each list uses a small shape declared below and starts
 * empty, so a patient with nothing in a section gets an empty list.
 */
namespace ValmeRex.Services.DTOs;

public class PortalSummaryDto
{
    public List<PortalAppointmentDto> Appointments { get; set; } = new();
    public decimal Balance { get; set; }
    public List<PortalConsentDto> Consents { get; set; } = new();
    public List<PortalInstalmentDto> Instalments { get; set; } = new();
    public Guid PatientId { get; set; }
    public string PatientName { get; set; } = string.Empty;
    public string? PatientPhone { get; set; }
    public List<PortalRequestDto> Requests { get; set; } = new();
}

public class PortalAppointmentDto
{
    public DateTime Date { get; set; }
    public string? DoctorName { get; set; }
    public string? Reason { get; set; }
    /// <summary>
    /// Nullable, so an appointment can carry only its Date, with no time.
    /// </summary>
    public DateTime? StartTime { get; set; }
}

public class PortalConsentDto
{
    public DateTime Date { get; set; }
    public string? Text { get; set; }
    public string Type { get; set; } = string.Empty;
}

public class PortalInstalmentDto
{
    public decimal Amount { get; set; }
    public DateTime DueDate { get; set; }
    /// <summary>
    /// A stored flag; it is not computed here from DueDate.
    /// </summary>
    public bool IsOverdue { get; set; }
}

public class PortalRequestDto
{
    public DateTime PreferredDate { get; set; }
    /// <summary>
    /// The preferred time is optional, but the preferred date is required.
    /// </summary>
    public TimeSpan? PreferredTime { get; set; }
    public string Status { get; set; } = string.Empty;
}
