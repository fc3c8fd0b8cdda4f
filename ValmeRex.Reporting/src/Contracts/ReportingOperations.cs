namespace ValmeRex.Reporting.Contracts;

/// <summary>
/// Names of the authorization policies that guard report templates: reading them, and changing
/// them in the report designer. The host registers a policy under each name.
/// </summary>
public static class ReportingOperations
{
    public const string Read = "reporting.read";
    public const string Write = "reporting.write";
}
