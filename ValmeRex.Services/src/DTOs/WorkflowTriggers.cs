namespace ValmeRex.Services.DTOs;

/// <summary>
/// The trigger events an automated workflow can react to; WorkflowRunner finds the events of each.
/// </summary>
public static class WorkflowTriggers
{
    public const string PatientRegistered = "PatientRegistered";
    public const string BookingCreated = "BookingCreated";
    public const string NoShow = "NoShow";
    public const string VisitCompleted = "VisitCompleted";
    public const string PaymentReceived = "PaymentReceived";

    public static IReadOnlyList<string> All { get; } =
        [PatientRegistered, BookingCreated, NoShow, VisitCompleted, PaymentReceived];
}
