/*
 * Describes report templates at three levels. A summary has the type, the default and system
 * flags, the version and timestamps. A detail view adds the FRX layout text, and an update payload
 * holds only the name and the FRX text.
 */
namespace ValmeRex.Reporting.DTOs
{
    public class ReportTemplateDto
    {
        public Guid Id { get; set; }
        public string ReportType { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public bool IsDefault { get; set; }
        public bool IsSystem { get; set; }
        public int Version { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime ModifiedAt { get; set; }
    }

    public class ReportTemplateDetailDto : ReportTemplateDto
    {
        public string FrxContent { get; set; } = string.Empty;
    }

    public class ReportTemplateUpdateDto
    {
        public string Name { get; set; } = string.Empty;
        public string FrxContent { get; set; } = string.Empty;
    }
}
