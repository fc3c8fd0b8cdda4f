/*
 * Records a patient's eye prescription, with sphere, cylinder, axis, add and Va values for OD and
 * for OS. It also holds Pd and Iop values for each side and the LensOrders made from it.
 */
namespace ValmeRex.Data.Models;

public class EyePrescription : BaseEntity
{
    public Guid PatientId { get; set; }
    public Guid? ExaminationId { get; set; }
    public DateTime PrescriptionDate { get; set; }

    // Right eye (OD)
    public double? OdSphere { get; set; }
    public double? OdCylinder { get; set; }
    /// <summary>
    /// Axis values are whole numbers while sphere, cylinder and add are doubles. All are nullable,
    /// so either eye can be left blank.
    /// </summary>
    public int? OdAxis { get; set; }
    public double? OdAdd { get; set; }
    public string? OdVa { get; set; }

    // Left eye (OS)
    public double? OsSphere { get; set; }
    public double? OsCylinder { get; set; }
    public int? OsAxis { get; set; }
    public double? OsAdd { get; set; }
    public string? OsVa { get; set; }

    public double? PdRight { get; set; }
    public double? PdLeft { get; set; }
    public double? IopRight { get; set; }
    public double? IopLeft { get; set; }
    public string? Notes { get; set; }

    public virtual Patient Patient { get; set; } = null!;
    /// <summary>
    /// LensOrders starts as an empty list.
    /// </summary>
    public virtual ICollection<LensOrder> LensOrders { get; set; } = new List<LensOrder>();
}
