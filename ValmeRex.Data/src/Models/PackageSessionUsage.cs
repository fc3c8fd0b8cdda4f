/*
 * Records one session taken from a patient's package, optionally tied to an examination.
 */
namespace ValmeRex.Data.Models
{
    public class PackageSessionUsage : BaseEntity
    {
        public Guid PatientPackageId { get; set; }
        public Guid? ExaminationId { get; set; }
        public DateTime UsageDate { get; set; }
    }
}
