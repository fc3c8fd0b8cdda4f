/*
 * A booking's sync payload, adding date, optional patient, queue number and an int status on top
 * of SyncEntityBase's members.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class BookingSyncDto : SyncEntityBase
{
    public DateTime Date { get; set; }
    public Guid? PatientId { get; set; }
    public int QueueNumber { get; set; }
    public int Status { get; set; }
}
