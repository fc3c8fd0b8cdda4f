/*
 * Records a spectacle order tied to a patient and an eye prescription, with lens and frame
 * details, prices, status and expected and actual delivery dates.
 */
namespace ValmeRex.Data.Models;

public class LensOrder : BaseEntity
{
    public Guid PatientId { get; set; }
    public Guid EyePrescriptionId { get; set; }
    public DateTime OrderDate { get; set; }
    public string? LensType { get; set; }
    public string? LensMaterial { get; set; }
    public string? LensCoating { get; set; }
    public string? FrameBrand { get; set; }
    public string? FrameModel { get; set; }
    public decimal LensPrice { get; set; }
    public decimal FramePrice { get; set; }
    /// <summary>
    /// TotalPrice is stored, not computed from LensPrice and FramePrice here.
    /// </summary>
    public decimal TotalPrice { get; set; }
    public LensOrderStatus Status { get; set; }
    public DateTime? ExpectedDeliveryDate { get; set; }
    public DateTime? DeliveredDate { get; set; }
    public string? Notes { get; set; }

    public virtual Patient? Patient { get; set; }
    public virtual EyePrescription? EyePrescription { get; set; }
}
