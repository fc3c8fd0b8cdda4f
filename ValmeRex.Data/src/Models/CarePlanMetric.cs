namespace ValmeRex.Data.Models
{
    /// <summary>
    /// A logged measurement/metric recorded against a care plan over time —
    /// e.g. blood pressure, blood glucose, medication adherence.
    /// </summary>
    public class CarePlanMetric : BaseEntity
    {
        public Guid CarePlanId { get; set; }
        public CarePlan CarePlan { get; set; } = null!;

        public string MetricName { get; set; } = string.Empty;
        public string? Unit { get; set; }
        public double Value { get; set; }
        /// <summary>
        /// Either bound may be null, which leaves the target range open on that side.
        /// </summary>
        public double? TargetMin { get; set; }
        public double? TargetMax { get; set; }
        public DateTime RecordedDate { get; set; } = DateTime.UtcNow;
        public string? Notes { get; set; }
    }
}
