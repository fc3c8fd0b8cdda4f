/*
 * Records one import of results from an outside source, with its source type and name, status,
 * record counts and any error; the imported results themselves are kept as a JSON string in
 * ResultDataJson.
 */
namespace ValmeRex.Data.Models
{
    public class ExternalResultImport : BaseEntity
    {
        /// <summary>
        /// Nullable, so an import can exist without a linked patient.
        /// </summary>
        public Guid? PatientId { get; set; }
        public ImportSourceType SourceType { get; set; }
        public string SourceName { get; set; } = string.Empty;
        public string? FileName { get; set; }
        public ImportStatus Status { get; set; }
        public DateTime ImportDate { get; set; }
        public string? ResultType { get; set; }
        public string? ResultDataJson { get; set; }
        public string? ErrorMessage { get; set; }
        public int TotalRecords { get; set; }
        /// <summary>
        /// This class does not keep ImportedRecords at or below TotalRecords.
        /// </summary>
        public int ImportedRecords { get; set; }
        public string? ImportedBy { get; set; }
        public string? Notes { get; set; }

        public Patient? Patient { get; set; }
    }
}
