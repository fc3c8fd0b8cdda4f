namespace ValmeRex.Data.Models;

/// <summary>
/// Abnormal when the value falls outside the reading's lower or upper bound.
/// </summary>
public enum WearableReadingStatus { Normal, Abnormal }
