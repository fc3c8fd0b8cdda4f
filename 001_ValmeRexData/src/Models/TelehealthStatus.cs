namespace ValmeRex.Data.Models;

/// <summary>
/// A new session starts as Pending; Pending and Scheduled sessions count as upcoming.
/// </summary>
public enum TelehealthStatus { Pending, Scheduled, InProgress, Completed, Cancelled }
