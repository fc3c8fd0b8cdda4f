/*
 * Optical prescriptions, recorded per eye, and the lens orders placed against a prescription. The
 * using directive supplies LensOrderStatus. Prices and status are stored fields; nothing in these
 * classes computes them.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class EyePrescriptionDto
{
    public Guid Id { get; set; }
    public Guid PatientId { get; set; }
    public string PatientName { get; set; } = string.Empty;
    public DateTime PrescriptionDate { get; set; }
    /// <summary>
    /// Od* properties describe one eye and Os* properties the other, with matching sphere,
    /// cylinder, axis, add and visual-acuity fields. All are nullable, so either eye or any value
    /// can be left blank.
    /// </summary>
    public double? OdSphere { get; set; }
    public double? OdCylinder { get; set; }
    /// <summary>
    /// Axis is an int while sphere, cylinder and add are doubles. No range is enforced here.
    /// </summary>
    public int? OdAxis { get; set; }
    public double? OdAdd { get; set; }
    public string? OdVa { get; set; }
    public double? OsSphere { get; set; }
    public double? OsCylinder { get; set; }
    public int? OsAxis { get; set; }
    public double? OsAdd { get; set; }
    public string? OsVa { get; set; }
    /// <summary>
    /// Pupillary distance and pressure use Right/Left suffixes instead of the Od/Os prefixes.
    /// </summary>
    public double? PdRight { get; set; }
    public double? PdLeft { get; set; }
    public double? IopRight { get; set; }
    public double? IopLeft { get; set; }
    public string? Notes { get; set; }
    public List<LensOrderDto> LensOrders { get; set; } = new();
}

public class EyePrescriptionCreateUpdateDto
{
    public Guid? Id { get; set; }
    public Guid PatientId { get; set; }
    public Guid? ExaminationId { get; set; }
    public double? OdSphere { get; set; }
    public double? OdCylinder { get; set; }
    public int? OdAxis { get; set; }
    public double? OdAdd { get; set; }
    public string? OdVa { get; set; }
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
}

public class LensOrderDto
{
    public Guid Id { get; set; }
    public Guid EyePrescriptionId { get; set; }
    public Guid PatientId { get; set; }
    public string? LensType { get; set; }
    public string? LensMaterial { get; set; }
    public string? LensCoating { get; set; }
    public string? FrameBrand { get; set; }
    public string? FrameModel { get; set; }
    public decimal LensPrice { get; set; }
    public decimal FramePrice { get; set; }
    /// <summary>
    /// TotalPrice is stored separately and is not computed from LensPrice plus FramePrice in this
    /// class.
    /// </summary>
    public decimal TotalPrice { get; set; }
    public LensOrderStatus Status { get; set; }
    /// <summary>
    /// Enum member name, computed on read.
    /// </summary>
    public string StatusName => Status.ToString();
    public DateTime OrderDate { get; set; }
    public DateTime? ExpectedDeliveryDate { get; set; }
    public DateTime? DeliveredDate { get; set; }
    public string? Notes { get; set; }
}

public class LensOrderCreateDto
{
    public Guid EyePrescriptionId { get; set; }
    public Guid PatientId { get; set; }
    public string? LensType { get; set; }
    public string? LensMaterial { get; set; }
    public string? LensCoating { get; set; }
    public string? FrameBrand { get; set; }
    public string? FrameModel { get; set; }
    /// <summary>
    /// The create shape has no TotalPrice, Status, OrderDate or DeliveredDate.
    /// </summary>
    public decimal LensPrice { get; set; }
    public decimal FramePrice { get; set; }
    public DateTime? ExpectedDeliveryDate { get; set; }
    public string? Notes { get; set; }
}
