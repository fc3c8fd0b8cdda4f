using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class BookingSyncDto
{
    public Guid Id { get; set; }
    public DateTime Date { get; set; }
    public Guid? PatientId { get; set; }
    public int QueueNumber { get; set; }
    public int Status { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? ModifiedAt { get; set; }
    public bool IsDeleted { get; set; }
    public Guid? TenantId { get; set; }
    public int Version { get; set; }
}
