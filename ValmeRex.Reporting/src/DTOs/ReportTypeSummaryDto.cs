/*
 * Summarizes one report type: its display name, the template in effect, whether that template is
 * custom, and its last change time.
 */
namespace ValmeRex.Reporting.DTOs
{
    public class ReportTypeSummaryDto
    {
        public string ReportType { get; set; } = string.Empty;
        public string DisplayName { get; set; } = string.Empty;
        public Guid CurrentTemplateId { get; set; }
        public bool IsCustomized { get; set; }
        public DateTime ModifiedAt { get; set; }
    }
}
