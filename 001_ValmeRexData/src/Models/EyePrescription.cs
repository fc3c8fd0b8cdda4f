namespace ValmeRex.Data.Models;

public class EyePrescription : BaseEntity
{
    public Guid PatientId { get; set; }
    public Guid? ExaminationId { get; set; }
    public DateTime PrescriptionDate { get; set; }

    // Right eye (OD)
    public decimal? OdSphere { get; set; }
    public decimal? OdCylinder { get; set; }
    public int? OdAxis { get; set; }
    public decimal? OdAdd { get; set; }
    public string? OdVa { get; set; }

    // Left eye (OS)
    public decimal? OsSphere { get; set; }
    public decimal? OsCylinder { get; set; }
    public int? OsAxis { get; set; }
    public decimal? OsAdd { get; set; }
    public string? OsVa { get; set; }

    public decimal? PdRight { get; set; }
    public decimal? PdLeft { get; set; }
    public decimal? IopRight { get; set; }
    public decimal? IopLeft { get; set; }
    public string? Notes { get; set; }

    public virtual Patient Patient { get; set; } = null!;
    public virtual ICollection<LensOrder> LensOrders { get; set; } = new List<LensOrder>();
}
