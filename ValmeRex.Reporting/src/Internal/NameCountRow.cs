namespace ValmeRex.Reporting.Internal;

/// <summary>
/// A name and its count, e.g. one of the month's top diagnoses.
/// </summary>
internal class NameCountRow
{
    public string Name { get; set; } = string.Empty;
    public int Count { get; set; }
}
