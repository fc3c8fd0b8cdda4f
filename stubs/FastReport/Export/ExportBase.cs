// Stand-in for FastReport.Export.ExportBase (the FastReport renderer is not served here): the base
// of the exports that Report.Export writes with.
using FastReport.Engine;

namespace FastReport.Export;

public abstract class ExportBase
{
    internal abstract void Export(PreparedReport report, Stream stream);
}
