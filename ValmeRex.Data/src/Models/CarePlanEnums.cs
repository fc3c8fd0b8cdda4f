/*
 * Statuses and activity types for care plans, their activities, and pathways.
 */
namespace ValmeRex.Data.Models;

public enum CarePlanStatus
{
    Draft,
    Active,
    OnHold,
    Completed,
    Cancelled
}

public enum CarePlanActivityType
{
    Task,
    Medication,
    FollowUp,
    LabOrder,
    Referral,
    Education,
    Monitoring,
    /// <summary>
    /// Other is 99, so it keeps its value if types are added after Monitoring (6).
    /// </summary>
    Other = 99
}

public enum CarePlanActivityStatus
{
    Pending,
    InProgress,
    Completed,
    Skipped,
    Overdue
}

public enum PathwayStatus
{
    Active,
    Completed,
    Deviated,
    Cancelled
}
