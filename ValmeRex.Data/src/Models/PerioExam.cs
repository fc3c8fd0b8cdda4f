/*
 * A periodontal exam of a patient on a given date, holding one measurement row per tooth in Teeth.
 */
namespace ValmeRex.Data.Models
{
    public class PerioExam : BaseEntity
    {
        public Guid PatientId { get; set; }
        public DateTime ExamDate { get; set; }
        public Guid? ExaminerEmployeeId { get; set; }
        public string? Notes { get; set; }

        public ICollection<PerioToothMeasurement> Teeth { get; set; } = new List<PerioToothMeasurement>();
    }
}
