namespace ValmeRex.Reporting.Contracts;

/// <summary>
/// Authorization policy names of the reporting operations (the report designer page requires
/// both). Each policy is named after the permission it asks for.
/// </summary>
public static class ReportingOperations
{
    /// <summary>Read report templates.</summary>
    public const string Read = "reports.view";

    /// <summary>Change report templates.</summary>
    public const string Write = "administration.manage";
}
