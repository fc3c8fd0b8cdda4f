/*
 * Span of care for one patient, with one global fee, a start date, an optional end date, a status,
 * and the invoices raised under it.
 */
namespace ValmeRex.Data.Models
{
    public class CareEpisode : BaseEntity
    {
        public Guid PatientId { get; set; }
        public string Name { get; set; } = string.Empty;
        public CareEpisodeType Type { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public decimal GlobalFee { get; set; }
        public CareEpisodeStatus Status { get; set; }
        public string? Notes { get; set; }

        /// <summary>
        /// The null! initializer only silences nullable warnings, so this holds null until it is
        /// set or loaded.
        /// </summary>
        public virtual Patient Patient { get; set; } = null!;
        public virtual ICollection<Invoice> Invoices { get; set; } = new List<Invoice>();
    }
}
