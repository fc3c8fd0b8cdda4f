/*
 * Records one dental procedure on a tooth for a patient, with its name, code, surfaces, date,
 * status and cost. It may also be tied to an examination, a medical service, a performing employee
 * and an invoice line.
 */
namespace ValmeRex.Data.Models;

public class DentalProcedure : BaseEntity
{
    public Guid PatientId { get; set; }
    public Guid? ExaminationId { get; set; }
    /// <summary>
    /// ToothRecordId is required, unlike the examination, service and employee links. The
    /// ToothRecord navigation pairs with it.
    /// </summary>
    public Guid ToothRecordId { get; set; }
    public Guid? MedicalServiceId { get; set; }
    /// <summary>
    /// The invoice line this procedure was billed on; null until billed.
    /// </summary>
    public Guid? InvoiceItemId { get; set; }
    public Guid? PerformedByEmployeeId { get; set; }
    public string ProcedureName { get; set; } = string.Empty;
    public string? CdtCode { get; set; }
    public string? Surfaces { get; set; }
    public DateTime ProcedureDate { get; set; }
    public DentalProcedureStatus Status { get; set; }
    public decimal Cost { get; set; }
    public string? Notes { get; set; }

    /// <summary>
    /// The null! initializers mark these navigations as non-nullable while leaving them null until
    /// they are assigned.
    /// </summary>
    public virtual Patient Patient { get; set; } = null!;
    public virtual ToothRecord ToothRecord { get; set; } = null!;
}
