/*
 * Records one examination: its date, vital signs, SOAP note fields and the prescriptions,
 * diagnoses, investigations, InBody visits and ICD codes tied to it, with the patient reached
 * through the booking.
 */
namespace ValmeRex.Data.Models;

public class Examination : BaseEntity
{
    /// <summary>
    /// Defaults to local time when the object is created, not UTC.
    /// </summary>
    public DateTime Date { get; set; } = DateTime.Now;
    public Examination()
    {
        // Collections start empty so callers can add items straight away; IcdCodes gets the same
        // from its initializer.
        Prescriptions = new List<Prescription>();
        Diagnoses = new List<ExaminationDiagnosis>();
        Investigations = new List<VisitMedicalInvestigation>();
        VisitInBodies = new List<VisitInBody>();
    }
    public Guid? BookingId { get; set; }
    public Guid? EmployeeId { get; set; }

    // Vital Signs
    public double Temperature { get; set; }
    /// <summary>
    /// Vitals are non-nullable, so a reading never entered reads as 0, not null.
    /// </summary>
    public double Weight { get; set; }
    public double RespiratoryRate { get; set; }
    public double BloodPressureHigh { get; set; }
    public double BloodPressureLow { get; set; }
    public double HeartRate { get; set; }
    public double SpO2 { get; set; }

    // SOAP
    public string? SubjectiveData { get; set; }  // S - Subjective
    public string? ObjectiveData { get; set; }   // O - Objective
    public string? PositiveData { get; set; }     // A - Assessment
    public int FollowUpPeriod { get; set; }      // P - Plan timeframe
    public string? FollowUpData { get; set; }     // P - Plan details

    // Navigation
    public virtual Booking? Booking { get; set; }
    public virtual ICollection<Prescription> Prescriptions { get; set; }
    public virtual ICollection<VisitInBody> VisitInBodies { get; set; }
    public virtual ICollection<ExaminationDiagnosis> Diagnoses { get; set; }
    public virtual ICollection<VisitMedicalInvestigation> Investigations { get; set; }
    public virtual ICollection<ExaminationIcdCode> IcdCodes { get; set; } = [];

    /// <summary>
    /// Derived with no value of its own; null when there is no booking or Booking is not loaded.
    /// </summary>
    public Patient? Patient => Booking?.Patient;
}
