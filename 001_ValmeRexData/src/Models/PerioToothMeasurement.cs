namespace ValmeRex.Data.Models
{
    public class PerioToothMeasurement : BaseEntity
    {
        public Guid PerioExamId { get; set; }
        public int ToothNumber { get; set; }
        public string PocketDepths { get; set; } = string.Empty;
        public string Recessions { get; set; } = string.Empty;
        public string Bleeding { get; set; } = string.Empty;
        public string Plaque { get; set; } = string.Empty;
        public int Mobility { get; set; }
        public int Furcation { get; set; }
        public bool IsMissing { get; set; }
        public bool IsImplant { get; set; }

        public PerioExam PerioExam { get; set; } = null!;
    }
}
