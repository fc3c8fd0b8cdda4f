/*
 * Holds one byte array per page image and a prefix for file names.
 */
namespace ValmeRex.Reporting.DTOs
{
    public class ReportPageImagesDto
    {
        public IReadOnlyList<byte[]> PageImages { get; set; } = [];
        public string FileNamePrefix { get; set; } = string.Empty;
    }
}
